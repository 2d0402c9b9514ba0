namespace GALTENEX.Optimization.Tasks
{
    public delegate void SESyncCompletedHandler(object sender, SESyncCompletedEventArgs e);
}

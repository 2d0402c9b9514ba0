namespace GALTENEX.Common
{
    public delegate void AsyncExecuteCompletedEventHandler(object sender, AsyncExecuteCompletedEventArgs e);
}

namespace ZALRELIN.Device
{
    public delegate void ICancelEventHandler(object sender, ICancelEventArgs e);
}

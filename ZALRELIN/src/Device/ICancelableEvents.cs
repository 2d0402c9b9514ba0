/*
 * Cancel flag contract and handler delegate for cancelable event arguments.
 */
namespace ZALRELIN.Device
{
    public delegate void ICancelEventHandler(object sender, ICancelEventArgs e);

    public interface ICancelEventArgs
    {
        bool Cancel { get; set; }
    }
}

/*
 * Handler signature for IAsyncReadLineTask.NewOutputLine, receiving the sender and
 * AsyncTaskReadLineEventArgs.
 */
namespace ZALRELIN.Device {
    public delegate void AsyncTaskReadLineEventHandler(object sender, AsyncTaskReadLineEventArgs e);
}

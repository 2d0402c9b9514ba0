/*
 * Completion data for a task, readable from COM: the outcome both as a TaskCompletedStatus value
 * and as success and cancel flags, plus the result, error details and caller state.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("BE8A0F24-245D-4EDC-8F69-0347D3E18AAA")]
    public interface IAsyncTaskCompletedEventArgs
    {
        IAsyncTask Task { get; }
        TaskCompletedStatus Status { get; }
        bool IsSuccessCompleted { get; }
        bool Cancelled { get; }
        object Result { get; }
        Exception Error { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
        object UserState { get; }
    }
    /// <summary>
    /// Hidden from COM, so COM clients get this data through IAsyncTaskHandlers.AsyncCompleted
    /// instead.
    /// </summary>
    [ComVisible(false)]
    public delegate void IAsyncTaskCompletedEventHandler(object sender, IAsyncTaskCompletedEventArgs e);
}

/*
 * Progress data readable from COM. Cancel is read-only here, but
 * CancelableProgressChangedEventArgs implements it with a setter and takes ProgressPercentage and
 * UserState from System.ComponentModel.ProgressChangedEventArgs.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 可取消进度报告事件参数
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("114F9434-E2F2-4065-9E3E-E8EEF20C6F1E")]
    public interface IProgressChangedEventArgs
    {
        int ProgressPercentage { get; }
        object UserState { get; }
        bool Cancel { get; }
    }
    [ComVisible(false)]
    public delegate void IProgressChangedEventHandler(object sender, IProgressChangedEventArgs e);
}

/*
 * IAsyncTaskStep is disposable and ended with Complete. Step event arguments reuse every
 * completion field, add Cancel through ICancelEventArgs, and name the IAsyncTaskExecution parent.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    public interface IAsyncTaskStep : IDisposable
	{
        void Complete();
	}

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("9D84926E-B3A0-4303-AA88-C80406B08387")]
    public interface IAsyncTaskStepEventArgs : IAsyncTaskCompletedEventArgs, ICancelEventArgs
    {
        IAsyncTaskExecution ParentTask { get; }

        string Name { get; }

        TaskStep Value { get; }

        string ValueName { get; }

        object UserValue { get; set; }

        /// <summary>
        /// Handled and UserValue are settable, so handlers can write values back.
        /// </summary>
        bool Handled { get; set; }
    }
    [ComVisible(false)]
    public delegate void IAsyncTaskStepEventHandler(object sender, IAsyncTaskStepEventArgs e);
}

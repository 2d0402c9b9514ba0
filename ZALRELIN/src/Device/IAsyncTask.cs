/*
 * Defines the task contract shared by .NET and COM callers. IAsyncTask merges IAsyncResult, the
 * events in IAsyncTaskEvents and ISyncTaskEvents, and disposal, then adds name, state,
 * cancellation and waiting. COM clients subscribe through IAsyncTaskHandlers, whose five methods
 * match the five events by name and signature, and AsyncTaskEventProvider is named as the bridge
 * between them. The fixed Guid and DispId values are the identity COM binds to, so they must stay
 * stable.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ZALRELIN.Device
{
    [ComVisible(false)]
    [Obfuscation]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComEventInterface(typeof(IAsyncTaskHandlers), typeof(AsyncTaskEventProvider))]
    [Guid("07112A3F-35FD-43CD-838C-8EF617AF78FC")]
    public interface IAsyncTaskEvents
    {
        event IProgressChangedEventHandler AsyncProgressChanged;
        event IAsyncTaskCompletedEventHandler AsyncCompleted;
        event EventHandler StateChanged;
        event EventHandler Canceling;
        event IAsyncTaskStepEventHandler StepChanged;
    }

    /// <summary>
    /// WaitDone answers only with a bool, while WaitResult returns the full completion arguments,
    /// so a caller can read Status, Error or Result after waiting.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("94D4A8CF-B806-4FBD-89F6-DADCC1D92D4C")]
    public interface IAsyncTask : IAsyncResult, IAsyncTaskEvents, ISyncTaskEvents, IDisposable
    {
        string Name { get; }

        AsyncTaskState State { get; }

        bool IsSuccessCompleted { get; }

        bool CanContinue { get; }

        bool IsCancelled { get; }

        void Cancel();
        bool WaitDone();
        bool WaitDone(int millisecondsTimeout);
        IAsyncTaskCompletedEventArgs WaitResult(int millisecondsTimeout);
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("2847F1A8-03A9-4A7D-9B64-2F0C1581E397")]
    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    public interface IAsyncTaskHandlers
    {
        /// <summary>
        /// DispIds 1 to 5 follow the event order in IAsyncTaskEvents; renumbering them breaks
        /// late-bound COM sinks.
        /// </summary>
        [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
        [DispId(1)]
        void AsyncProgressChanged(object sender, IProgressChangedEventArgs e);
        [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
        [DispId(2)]
        void AsyncCompleted(object sender, IAsyncTaskCompletedEventArgs e);
        [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
        [DispId(3)]
        void StateChanged(object sender, EventArgs e);
        [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
        [DispId(4)]
        void Canceling(object sender, EventArgs e);
        [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
        [DispId(5)]
        void StepChanged(object sender, IAsyncTaskStepEventArgs e);
    }
}

/*
 * Implements IAsyncResult as a completion holder whose wait handle is created only when first
 * requested, under a lock, and is signalled at creation if isCompleted is already set. Other code
 * in the assembly writes the internal fields isCompleted, resetEvent and invokeSyncObject. The
 * finalizer passes false to Dispose, so the event is closed only through Dispose().
 */
using System;
using System.Threading;

namespace ZALRELIN.Device
{
    public class AsyncResult : System.IAsyncResult, IDisposable
    {
        internal System.Threading.ManualResetEvent resetEvent = null;
        internal bool isCompleted = false;
        private readonly bool synchronous;
        protected object userState = null;
        internal object invokeSyncObject = new object();
        
        public AsyncResult()
        {
        }

        ~AsyncResult()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // マネージ リソースを開放します。
                System.Threading.ManualResetEvent tmpEvent = this.resetEvent;
                if (tmpEvent != null)
                {
                    resetEvent = null;
                    tmpEvent.Close();
                }
            }
        }

        #region IAsyncResult メンバ

        System.Threading.WaitHandle IAsyncResult.AsyncWaitHandle
        {
            get
            {
                return AsyncWaitHandle;
            }
        }
        public System.Threading.EventWaitHandle AsyncWaitHandle
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the event exists,
                // and the inner test under invokeSyncObject stops two threads from each creating
                // an event.
                if (resetEvent == null)
                {
                    lock (invokeSyncObject)
                    {
                        if (resetEvent == null)
                        {
                            resetEvent = new ManualResetEvent(false);
                            // If completion was recorded before anyone asked for the handle, the
                            // new event starts signalled, so a waiter does not block forever.
                            if (this.isCompleted)
                            {
                                resetEvent.Set();
                            }
                        }
                    }
                }
                return resetEvent;
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                // True only once the operation has completed and was flagged synchronous; before
                // completion it is false even for synchronous operations.
                return this.isCompleted && this.synchronous;
            }
        }

        public bool Synchronous
        {
            get
            {
                return this.synchronous;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return this.isCompleted;
            }
        }

        public object AsyncState
        {
            get
            {
                return this.userState;
            }
        }

        public object UserState
        {
            get
            {
                return this.userState;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this.invokeSyncObject;
            }
        }
        #endregion
    }
}

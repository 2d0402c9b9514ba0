/*
 * Runs a callback once, after a timer interval passes with no ContinueDelay call. A periodic Timer
 * ticks on pool threads, and each tick checks a volatile flag that ContinueDelay sets. Cancel
 * disposes the timer.
 */
using System;
using System.Threading;

namespace ZALRELIN.Common
{
    public class DelayExecutionHelper
    {
        private Timer timer;
        private WaitCallback callback;
        private object userState;

        /// <summary>
        /// Set by ContinueDelay or Cancel and cleared at the end of each tick, so a tick runs the
        /// callback only if nothing set it since the previous tick; volatile because ticks and
        /// callers run on different threads.
        /// </summary>
        private volatile bool delay;

        public DelayExecutionHelper(int delayMilliseconds, WaitCallback callback, object userState)
        {
            if (delayMilliseconds <= 0)
            {
                throw new ArgumentException();
            }
            if (callback == null)
            {
                throw new ArgumentNullException();
            }

            this.callback = callback;
            this.userState = userState;

            // Due time and period are both the delay; e.g. with 100 ms and ContinueDelay at 50 ms,
            // the 100 ms tick skips and the 200 ms tick runs the callback.
            this.timer = new Timer(OnTimer, null, delayMilliseconds, delayMilliseconds);
        }

        private void Dispose()
        {
            Timer timer = this.timer;
            if (timer != null)
            {
                this.timer = null;
                timer.Dispose();
            }
        }

        public void Cancel()
        {
            this.delay = true;

            this.Dispose();
        }

        public void ContinueDelay()
        {
            this.delay = true;
        }

        private void OnTimer(object state)
        {
            if (delay == false)
            {
                //timeout; cancel the timer and execute action
                this.Cancel();
                this.DoExecution();
            }
            //continue delay for next turn
            this.delay = false;
        }

        private void DoExecution()
        {
            this.callback(userState);
        }
    }
}

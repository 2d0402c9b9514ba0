using System.Diagnostics;

namespace ZALRELIN.Tasks
{
    /// <summary>
    /// The waiting side of a started process.
    /// </summary>
    public class ProcessWaitHandle
    {
        private Process process;

        public ProcessWaitHandle(Process process)
        {
            this.process = process;
        }

        public void WaitForExit()
        {
            process.WaitForExit();
        }

        /// <summary>
        /// False where the process has no message loop (always under Mono on Linux).
        /// </summary>
        public bool WaitForInputIdle()
        {
            try
            {
                return process.WaitForInputIdle();
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
        }

        public int ExitCode
        {
            get { return process.ExitCode; }
        }

        public void Close()
        {
            process.Close();
        }
    }
}

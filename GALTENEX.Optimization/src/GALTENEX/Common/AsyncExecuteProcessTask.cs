namespace GALTENEX.Common {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using GALTENEX.Optimization;
    using GALTENEX.Optimization.Tasks;

    public class AsyncExecuteProcessTask : SEBaseAsyncTask {

        private StringBuilder outputResult; // get the external program's output to this StringBuilder
        private StringBuilder errorOutput;
        private Process process;
        private string processName;
        private bool isExited;
        private bool completedOnProcessExited;
        private readonly object exitWaitLock = new object(); // one WaitForExit() at a time: Mono's fails when two wait for the end of the output together

        private AsyncExecuteCompletedEventHandler execCompleted;

        public AsyncExecuteProcessTask(AsyncExecuteCompletedEventHandler completed, object userState)
            : this(completed, null, userState) {   
        }

        public AsyncExecuteProcessTask(AsyncExecuteCompletedEventHandler execCompleted, SESyncCompletedHandler completed, object userState)
            : base(completed, userState) {

            this.execCompleted = execCompleted;
            outputResult = new StringBuilder();
            errorOutput = new StringBuilder();
        }

        protected override void Dispose(bool disposing) {
            CloseProcess(true);

            base.Dispose(disposing);
        }

        protected void CloseProcess(bool kill) {
            var p = process;

            if (p != null) {
                if (kill) KillProcess();

                p.Close();
            }
        }

        private void KillProcess() {
            var p = process;

            if (p != null && !isExited) {
                try {
                    p.Kill();
                } catch(InvalidOperationException) {
                } catch(Exception err) {
                    Trace.WriteLine(string.Format("Kill Process {0} Error:", processName) + err.Message);
                }
            }
        }

        public override void Cancel() {
            base.Cancel();
            
            KillProcess();
        }

        public void Start(bool synchronous, string cmd) {
            Start(synchronous, new ProcessStartInfo(cmd));
        }

        public void Start(bool synchronous, ProcessStartInfo startInfo) {
            this.synchronous = synchronous;

            if (synchronous) {
                Execute(startInfo);
            } else {
                ThreadPool.QueueUserWorkItem(Execute, startInfo);
            }
        }

        private void Execute(object workUserState) {
            OnExecute((ProcessStartInfo)workUserState);
        }

        protected virtual void OnExecute(ProcessStartInfo startInfo) {
            OnProgress(0);
            
            Exception exception = null;

            try {                      
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;

                process = new Process();
                process.StartInfo = startInfo;

                process.EnableRaisingEvents = true;
                process.Exited += OnProcessExited;
                process.OutputDataReceived += process_OutputDataReceived;
                process.ErrorDataReceived += process_ErrorDataReceived;

                if (process.Start()) {
                    processName = Path.GetFileName(startInfo.FileName);
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    if (!Synchronous) {
                        OnExecuted();

                        while (!IsCompleted && !IsCancelled && !isExited) {
                            isExited = process.WaitForExit(100);
                        }
                        if (isExited) lock (exitWaitLock) process.WaitForExit(); // the asynchronous readers deliver the last lines after the exit
                    }
                }
            } catch(Exception ex) {
                exception = ex;
                Trace.WriteLine(ex);
            }

            if (!Synchronous || exception != null) {
                try {
                    OnProgress(100);
                    OnCompleted(exception);
                } catch(Exception ex) {
                    Trace.WriteLine(ex.Message);
                }
            }
        }

        protected virtual void OnExecuted() {
        }

        public bool WaitProcessExit(int millisecondsTimeout) {
            if (!isExited) {
                isExited = process.WaitForExit(millisecondsTimeout);
            }

            return isExited;
        }

        public override bool WaitDone(int millisecondsTimeout) {
            if (!Synchronous || IsCompleted){
                return base.WaitDone(millisecondsTimeout);
            }

            var startTicks = Environment.TickCount;
            do {
                // 100ms
                isExited = process.WaitForExit(100);
            } while (!IsCompleted && !isExited && !IsCancelled && (millisecondsTimeout < 0 || Environment.TickCount - startTicks < millisecondsTimeout));

            if (isExited) lock (exitWaitLock) process.WaitForExit(); // the output readers deliver the last lines after the exit

            return isExited;
        }

        public bool WaitResult(int millisecondsTimeout) {
            if (outputResult.Length == 0) {
                var startTicks = Environment.TickCount;
                do {
                    isExited = process.WaitForExit(100);
                    if (isExited) lock (exitWaitLock) process.WaitForExit(); // the output readers deliver the last lines after the exit
                    if (isExited || IsCancelled || (millisecondsTimeout >= 0 && Environment.TickCount - startTicks >= millisecondsTimeout)) break;
                } while (outputResult.Length == 0);
            }

            return outputResult.Length > 0;
        }
       
        private void OnProcessExited(object sender, EventArgs e) {
            isExited = true;

            if (Synchronous) {
                lock (exitWaitLock) process.WaitForExit(); // the output readers deliver the last lines after the exit
                OnCompleted(null); // asynchronous: OnExecute completes once the output is read
            }
        }

        private void process_ErrorDataReceived(object sender, DataReceivedEventArgs e) {
            if (!String.IsNullOrEmpty(e.Data)) {
                lock (outputResult) outputResult.AppendLine(e.Data);
                errorOutput.Append(e.Data);

                OnNewOutputLine(e.Data);
            }
        }

        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e) {
            if (!String.IsNullOrEmpty(e.Data)) {
                lock (outputResult) outputResult.AppendLine(e.Data);    
                OnNewOutputLine(e.Data);
            }
        }

        private void OnNewOutputLine(string line) {
            var exec = NewOutputLine;
            var arg = new AsyncExecuteCompletedEventArgs(null, false, AsyncState, line);
            if (exec != null) exec(this, arg);
        }

        public event AsyncExecuteCompletedEventHandler NewOutputLine;

        private void OnCompleted(Exception ex) {
            int code = ex==null ? 1 : 0;

            DoComplete(code != 0, ex);
        }

        protected override void OnCompleted(SESyncCompletedEventArgs e) {
            if(errorOutput.Length > 0) ErrorText = errorOutput.ToString();

            var arg = new AsyncExecuteCompletedEventArgs(Error, IsCancelled, AsyncState, ResultStr);

            var exec = execCompleted;
            if (exec != null) exec(this, arg);

            base.OnCompleted(e);
        }

        public override object Result {
            get { return ResultStr; }
        }

        public bool CompletedOnProcessExited {
            get { return completedOnProcessExited; }
            protected set { completedOnProcessExited = value; }
        }

        public string ResultStr {
            get { return outputResult.ToString(); }
        }
    }

    public class AsyncExecuteCompletedEventArgs: AsyncCompletedEventArgs {
        private string result;
        public AsyncExecuteCompletedEventArgs(Exception error, bool cancelled, object userState, string result) : base(error, cancelled, userState) {
            this.result = result;
        }

        public string Result {
            get {
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }

}

using System;
using System.Collections.Generic;
using System.Threading;

namespace GALTENEX.Optimization.Tasks
{
    /// <summary>
    /// Runs the tasks handed to BeginInvoke one after another on one background thread:
    /// a task starts when the one before it has completed.
    /// </summary>
    public class Synchronizer : IDisposable
    {
        private readonly Queue<SEAsyncExecuteTask> queue = new Queue<SEAsyncExecuteTask>();
        private Thread worker;
        private bool disposed;

        public void BeginInvoke(SEAsyncExecuteTask task)
        {
            if (task == null) return;

            lock (queue)
            {
                if (disposed) throw new ObjectDisposedException("Synchronizer");

                queue.Enqueue(task);
                if (worker == null)
                {
                    worker = new Thread(Run);
                    worker.IsBackground = true;
                    worker.Name = "Synchronizer";
                    worker.Start();
                }
            }
        }

        private void Run()
        {
            while (true)
            {
                SEAsyncExecuteTask task;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        worker = null;
                        return;
                    }
                    task = queue.Dequeue();
                }

                task.Execute();
                task.WaitDone();
            }
        }

        public void Dispose()
        {
            lock (queue)
            {
                disposed = true;
                queue.Clear();
            }
        }
    }
}

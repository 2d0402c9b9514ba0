using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace DataEraser.Tests
{
	// Part 007: job L8 (async tasks, sequence, parallel, scheduler, transaction, delayed execution).
	public class AsyncTaskTests
	{
		private readonly List<string> log = new List<string>();

		private AsyncTask Step(string name, bool success)
		{
			return new AsyncTask(name, (t, s) => { lock (log) { log.Add(name); } return success; }, null, null, null);
		}

		[Fact]
		public void AMultiTaskStopsAtTheFailingSecondTaskAndFailsTheRest()
		{
			SyncCompletedEventArgs done = null;
			var multi = new MultiAsyncTask((s, e) => done = e, "state");
			multi.Add(Step("1", true));
			multi.Add(new AsyncTask((t, s) => { log.Add("2"); throw new InvalidOperationException("boom"); }, null, null, null));
			AsyncTask third = Step("3", true);
			multi.Add(third);

			Assert.True(multi.Start());
			Assert.False(multi.WaitDone(10000));
			Assert.Equal(new[] { "1", "2" }, log);
			Assert.True(third.IsCompleted);
			Assert.False(third.IsSuccessCompleted);
			Assert.Equal("boom", third.ErrorText);
			Assert.Equal(SyncResult.Failure, done.Result);
			Assert.Equal("boom", done.ErrorText);
			Assert.Equal("state", done.UserState);
		}

		[Fact]
		public void AMultiTaskFailsWhenASubTaskThrowsOutsideItsWork()
		{
			var throwing = Step("1", true);
			throwing.StateChanged += (s, e) => { if (throwing.State == AsyncTaskState.Working) throw new InvalidOperationException("boom"); };
			var multi = new MultiAsyncTask(null, null);
			multi.Add(throwing);
			Assert.False(multi.Run());
			Assert.Equal("boom", multi.ErrorText);
		}

		[Fact]
		public void AParallelTaskRunsItsTasksTogether()
		{
			var both = new CountdownEvent(2);
			AsyncTaskWorkCallback meet = (t, s) => { both.Signal(); return both.Wait(10000); };
			var parallel = new ParallelAsyncTask(new IAsyncTask[] { new AsyncTask(meet, null, null, null), new AsyncTask(meet, null, null, null) },
				ParallelAsyncTask.ParallelResult.All, null, null, null);
			Assert.True(parallel.Run());

			var failing = new ParallelAsyncTask(new IAsyncTask[] { Step("a", true), Step("b", false) },
				ParallelAsyncTask.ParallelResult.All, null, null, null);
			Assert.False(failing.Run());
		}

		[Fact]
		public void AOneOfParallelTaskWithoutADesignatedTaskGivesTheFinishedTasksResult()
		{
			var parallel = new ParallelAsyncTask(new IAsyncTask[] { new DummyAsyncTask(TaskCompletedStatus.Success, "r", null, null, null) },
				ParallelAsyncTask.ParallelResult.OneSuccess, null, null, null);
			Assert.True(parallel.Run());
			Assert.Equal("r", parallel.Result);
		}

		[Fact]
		public void WaitingForAParallelTaskWhileItCompletesWaitsForTheCompletion()
		{
			var completing = new ManualResetEvent(false);
			var parallel = new ParallelAsyncTask(new IAsyncTask[] { Step("a", true) },
				ParallelAsyncTask.ParallelResult.All, null, (s, e) => { completing.Set(); Thread.Sleep(300); }, null);
			Assert.True(parallel.Start());
			Assert.True(completing.WaitOne(10000));
			Assert.True(parallel.WaitDone(5000));
		}

		[Fact]
		public void TheSingleSchedulerRunsTasksOneAfterAnotherInOrder()
		{
			var scheduler = new SingleAsyncTaskScheduler();
			AsyncTask removed = Step("removed", true);
			foreach (AsyncTask task in new[] { Step("1", true), removed, Step("2", false), Step("3", true) })
			{
				Assert.True(scheduler.Add(task));
			}
			Assert.True(scheduler.Remove(removed));
			Assert.True(scheduler.StartSchedule(true));
			Assert.Equal(new[] { "1", "2", "3" }, log);
			Assert.False(removed.IsStarted);
		}

		[Fact]
		public void ATransactionRunsItsTasksInOrderWhenTheOuterLevelCommits()
		{
			var transaction = new Transaction();
			transaction.Begin();
			transaction.AddTask(Step("1", true));
			transaction.Begin();
			AsyncTask inner = Step("2", true);
			transaction.AddTask(inner);
			IAsyncTask innerCommit = transaction.Commit(null, null);
			Assert.Equal(AsyncTaskState.Waiting, inner.State);
			Assert.False(innerCommit.IsCompleted);

			SyncCompletedEventArgs done = null;
			IAsyncTask commit = transaction.Commit((s, e) => done = e, null);
			Assert.True(commit.WaitDone(10000));
			Assert.Equal(new[] { "1", "2" }, log);
			Assert.True(innerCommit.IsSuccessCompleted);
			Assert.Equal(SyncResult.Success, done.Result);
			Assert.False(transaction.InTransaction);
		}

		[Fact]
		public void ACommitStartedWhileTheLastOneRunsStaysTheTaskToWaitFor()
		{
			var transaction = new Transaction();
			var gate = new ManualResetEvent(false);
			IAsyncTask second = null;
			transaction.Begin();
			transaction.AddTask(new AsyncTask((t, s) =>
			{
				transaction.Begin();
				transaction.AddTask(new AsyncTask((t2, s2) => gate.WaitOne(10000), null, null, null));
				second = transaction.Commit(null, null);
				return true;
			}, null, null, null));
			Assert.True(transaction.Commit(null, null).WaitDone(10000));
			Assert.Same(second, transaction.WaitCommitTaskDone(null, null));
			gate.Set();
			Assert.True(second.WaitDone(10000));
		}

		[Fact]
		public void ARolledBackOrRefusedTransactionRunsNothing()
		{
			var transaction = new Transaction();
			transaction.Begin();
			AsyncTask dropped = Step("dropped", true);
			transaction.AddTask(dropped);
			transaction.Rollback();
			Assert.Equal(0, transaction.TaskCount);
			Assert.False(transaction.InTransaction);

			transaction.Commiting += (t, s) => false;
			transaction.Begin();
			AsyncTask refused = Step("refused", true);
			transaction.AddTask(refused);
			Assert.False(transaction.Commit(null, null).WaitDone(10000));
			Assert.True(refused.IsCompleted);
			Assert.False(refused.IsSuccessCompleted);
			Assert.Empty(log);
			Assert.False(dropped.IsStarted);
		}

		[Fact]
		public void ATaskCancelledBeforeItStartsCompletesCancelledWithoutWorking()
		{
			SyncCompletedEventArgs done = null;
			bool canceling = false;
			var task = new AsyncTask((t, s) => { log.Add("work"); return true; }, null, (s, e) => done = e, null);
			task.Canceling += (s, e) => canceling = true;
			task.Cancel();
			Assert.False(task.Start());
			Assert.False(task.Run());
			Assert.True(canceling);
			Assert.True(task.IsCompleted);
			Assert.Equal(SyncResult.Cancelled, done.Result);
			Assert.Equal(AsyncTaskState.End, task.State);
			Assert.Empty(log);
		}

		[Fact]
		public void ARunningTaskSeesItsCancelAndEndsCancelled()
		{
			var started = new ManualResetEvent(false);
			var task = new AsyncTask((t, s) => { started.Set(); while (t.CanContinue) Thread.Sleep(10); return true; }, null, null, null);
			Assert.True(task.Start());
			Assert.True(started.WaitOne(10000));
			task.Cancel();
			Assert.False(task.WaitDone(10000));
			Assert.Equal(TaskCompletedStatus.Cancelled, task.WaitResult(0).Status);
		}

		[Fact]
		public void DelayExecutionRunsOnceAfterTheLastContinueAndNotAfterCancel()
		{
			var ran = new ManualResetEvent(false);
			var helper = new DelayExecutionHelper(300, s => ran.Set(), null);
			for (int i = 0; i < 20; i++)
			{
				helper.ContinueDelay();
				Thread.Sleep(20);
			}
			Assert.False(ran.WaitOne(0));
			Assert.True(ran.WaitOne(5000));

			var cancelled = new ManualResetEvent(false);
			new DelayExecutionHelper(50, s => cancelled.Set(), null).Cancel();
			Assert.False(cancelled.WaitOne(300));
			Assert.Throws<ArgumentException>(() => new DelayExecutionHelper(0, s => { }, null));
		}
	}
}

using System;
using System.Collections.Generic;
using System.Threading;
using GALTENEX.Optimization;
using GALTENEX.Optimization.Tasks;
using Xunit;

namespace DataEraser.Tests
{
	// Part 003: the GALTENEX task family (steps of a wipe task, tasks run one after another).
	public class SETaskTests
	{
		private class StepsTask : SEAsyncExecuteNewTask
		{
			private readonly Action<SEStepsProgress> work;

			public StepsTask(int steps, Action<SEStepsProgress> work, SESyncCompletedHandler completed)
				: base(false, null, completed)
			{
				TotalTasks = steps;
				this.work = work;
			}

			protected override void OnExecute()
			{
				work(new SEStepsProgress(this, TotalTasks));
			}
		}

		[Fact]
		public void StepsShareTheProgressAndTheLastStepCompletes()
		{
			var progress = new List<int>();
			SESyncCompletedEventArgs done = null;
			var task = new StepsTask(2, p =>
			{
				p.OnProgress(50);
				p.SyncResult = SESyncResult.Success;
				p.FireComplete();
				Assert.Null(done);
				Assert.Equal(0, p.ProgressPercentage);
				p.OnProgress(100);
				p.FireComplete();
			}, (s, e) => done = e);
			task.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);

			task.Execute();
			Assert.Equal(new[] { 25, 50, 100, 100 }, progress);
			Assert.Equal(SESyncResult.Success, done.Result);
			Assert.True(task.IsSuccessCompleted);
		}

		[Fact]
		public void AFailedStepEndsTheTaskWithItsErrorCode()
		{
			var results = new List<SESyncCompletedEventArgs>();
			var task = new StepsTask(3, p =>
			{
				p.SyncResult = SESyncResult.Failed;
				p.ErrorCode = -101;
				p.FireComplete();
				p.SyncResult = SESyncResult.Success;
				p.FireComplete();
			}, (s, e) => results.Add(e));

			task.Execute();
			Assert.Single(results);
			Assert.Equal(SESyncResult.Failed, results[0].Result);
			Assert.Equal(-101, results[0].ErrorCode);
		}

		private class LaterTask : SEAsyncExecuteTask
		{
			private readonly List<string> log;
			private readonly string name;

			public LaterTask(string name, List<string> log)
				: base(null, null, null)
			{
				this.name = name;
				this.log = log;
			}

			protected override void OnExecute()
			{
				lock (log) log.Add(name + " start");
				ThreadPool.QueueUserWorkItem(_ =>
				{
					Thread.Sleep(100);
					lock (log) log.Add(name + " end");
					FireComplete(true);
				});
			}
		}

		[Fact]
		public void ASynchronizerRunsTasksOneAfterAnother()
		{
			var log = new List<string>();
			var first = new LaterTask("a", log);
			var second = new LaterTask("b", log);
			using (var synchronizer = new Synchronizer())
			{
				synchronizer.BeginInvoke(first);
				synchronizer.BeginInvoke(null);
				synchronizer.BeginInvoke(second);
				Assert.True(second.WaitDone(20000));
			}
			Assert.Equal(new[] { "a start", "a end", "b start", "b end" }, log);
			Assert.Equal(SESyncResult.Success, first.SyncResult);
		}
	}
}

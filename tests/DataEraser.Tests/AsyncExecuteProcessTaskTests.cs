using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GALTENEX.Common;
using Xunit;
using static DataEraser.Tests.TestHelpers;

namespace DataEraser.Tests
{
	// Part 003: job L9 (AsyncExecuteProcessTask: run a process, line by line).
	public class AsyncExecuteProcessTaskTests
	{
		[Fact]
		public void EveryLineArrivesAndTheTaskSucceeds()
		{
			var lines = new List<string>();
			var task = new AsyncExecuteProcessTask(null, null);
			var errorLineArrived = new ManualResetEvent(false);
			// output lines wait for the first error line, so the two streams are read on two threads at once
			task.NewOutputLine += (s, e) => { if (e.Result[0] == 'e') errorLineArrived.Set(); else errorLineArrived.WaitOne(5000); lock (lines) { lines.Add(e.Result); } };
			task.Start(false, Shell("for i in $(seq 1000); do echo o$i; echo e$i 1>&2; done"));

			Assert.True(task.WaitDone(20000));
			Assert.True(task.IsSuccessCompleted);
			var expected = Enumerable.Range(1, 1000).SelectMany(i => new[] { "o" + i, "e" + i }).OrderBy(l => l, StringComparer.Ordinal);
			// the process may end before its last lines are read
			for (int i = 0; i < 100 && lines.Count < 2000; i++) Thread.Sleep(50);
			lock (lines) { Assert.Equal(expected, lines.OrderBy(l => l, StringComparer.Ordinal)); }
			Assert.Equal(expected, task.ResultStr.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(l => l, StringComparer.Ordinal));
		}

		[Fact]
		public void TheCompletedHandlerGetsEveryLine()
		{
			string result = null;
			var task = new AsyncExecuteProcessTask((s, e) => result = e.Result, null);
			// a slow reader: the process ends long before its lines are read
			task.NewOutputLine += (s, e) => Thread.Sleep(100);
			task.Start(false, Shell("echo alpha; echo beta; echo gamma"));

			Assert.True(task.WaitDone(20000));
			Assert.Equal(new[] { "alpha", "beta", "gamma" }, result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void ASynchronousStartReadsOutputAndErrorOnWait()
		{
			var task = new AsyncExecuteProcessTask(null, null);
			task.Start(true, Shell("echo out; echo err 1>&2; exit 3"));

			Assert.True(task.WaitDone(20000));
			Assert.Contains("out", task.ResultStr);
			Assert.Contains("err", task.ResultStr);
			Assert.Equal(task.ResultStr, task.Result);
		}

		[Fact]
		public void ASynchronousStartReadsALongOutputAndHandsItToTheCompletedHandler()
		{
			string result = null;
			var task = new AsyncExecuteProcessTask((s, e) => result = e.Result, null);
			// more than the pipe holds: the program ends only when its output is read
			task.Start(true, Shell("seq 100000"));

			Assert.True(task.AsyncWaitHandle.WaitOne(20000));
			Assert.Equal(Enumerable.Range(1, 100000).Select(i => i.ToString()), result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
			Assert.True(task.WaitDone(20000));
			Assert.Equal(result, task.ResultStr);
		}

		[Fact]
		public void WaitResultEndsWhenTheProgramEndsWithoutOutput()
		{
			var task = new AsyncExecuteProcessTask(null, null);
			task.Start(true, Shell("true"));
			var wait = System.Threading.Tasks.Task.Run(() => task.WaitResult(-1));

			Assert.True(wait.Wait(20000));
			Assert.False(wait.Result);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AProgramThatCannotStartFailsTheTask(bool synchronous)
		{
			AsyncExecuteCompletedEventArgs executed = null;
			var task = new AsyncExecuteProcessTask((s, e) => executed = e, null);
			task.Start(synchronous, new ProcessStartInfo("/nonexistent/program"));

			Assert.True(task.WaitDone(20000));
			Assert.False(task.IsSuccessCompleted);
			Assert.NotNull(task.Error);
			Assert.Same(task.Error, executed.Error);
		}
	}
}

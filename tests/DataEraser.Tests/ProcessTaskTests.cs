using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;
using static DataEraser.Tests.TestHelpers;
using ZALRELIN.Device;
using ZALRELIN.Tasks;

namespace DataEraser.Tests
{
	// Part 007: job L9 (run a process line by line; wait for a process).
	public class ProcessTaskTests
	{
		[Fact]
		public void AProcessTaskReadsEveryLineAndTheExitCode()
		{
			var lines = new List<string>();
			var task = new AsyncProcessTask(Shell("echo one; echo two 1>&2; echo three"), null, null);
			task.NewOutputLine += (s, e) => { lock (lines) { lines.Add(e.Result); } };
			Assert.True(task.Run());
			Assert.Equal(new[] { "one", "three", "two" }, lines.OrderBy(l => l));
			Assert.Equal("one\nthree\n", ((string)task.Result).Replace("\r", ""));
			Assert.Equal(0, task.ExitCode);
		}

		[Fact]
		public void ANonZeroExitFailsTheTask()
		{
			SyncCompletedEventArgs done = null;
			var task = new AsyncProcessTask(Shell("echo bad 1>&2; exit 3"), (s, e) => done = e, null);
			Assert.True(task.Start());
			Assert.False(task.WaitDone(20000));
			Assert.Equal(3, task.ExitCode);
			Assert.Equal(SyncResult.Failure, done.Result);
			Assert.Equal(3, done.ErrorCode);
			Assert.Contains("bad", task.ErrorText);
		}

		[Fact]
		public void AProcessWaitTaskSucceedsOnlyOnExitCodeZero()
		{
			var ok = new ProcessWaitTask(new ProcessWaitHandle(Process.Start(Shell("exit 0"))), ExecuteWait.UntilTerminated);
			Assert.True(ok.Run());
			var failed = new ProcessWaitTask(new ProcessWaitHandle(Process.Start(Shell("exit 2"))), ExecuteWait.UntilTerminated);
			Assert.False(failed.Run());
			Assert.Equal(2, failed.ErrorCode);
		}
	}
}

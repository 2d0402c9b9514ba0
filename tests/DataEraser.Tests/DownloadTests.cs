using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Tasks.Download;

namespace DataEraser.Tests
{
	// Part 007: job L10 (HTTP download with progress, resume and existing-file behaviour), against a server on 127.0.0.1.
	public class DownloadTests : IDisposable
	{
		private readonly byte[] content = Enumerable.Range(0, 64 * 1024).Select(i => (byte)(i * 7)).ToArray();
		private readonly DateTime lastModified = new DateTime(2020, 1, 2, 3, 4, 6, DateTimeKind.Utc);
		private readonly string folder = Path.Combine(Path.GetTempPath(), "DownloadTests" + Guid.NewGuid().ToString("N"));
		private readonly HttpListener listener = new HttpListener();
		private readonly string url;
		private string lastRange;
		private int pauseResponses;

		public DownloadTests()
		{
			Directory.CreateDirectory(folder);
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string prefix = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(prefix);
			listener.Start();
			url = prefix + "file.bin";
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Close();
			Directory.Delete(folder, true);
		}

		// Serves /file.bin (with Range; ?named adds a Content-Disposition name), redirects /moved to it,
		// pauses the next pauseResponses answers halfway, 404 for anything else.
		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				HttpListenerResponse response = context.Response;
				try
				{
					if (context.Request.Url.AbsolutePath == "/moved")
					{
						response.Redirect(url + context.Request.Url.Query);
						response.Close();
						continue;
					}
					if (context.Request.Url.AbsolutePath != "/file.bin")
					{
						response.StatusCode = 404;
						response.Close();
						continue;
					}
					lastRange = context.Request.Headers["Range"];
					int from = lastRange == null ? 0 : int.Parse(lastRange.Substring(6).Split('-')[0]);
					if (from > 0)
					{
						response.StatusCode = 206;
						response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, content.Length - 1, content.Length));
					}
					response.ContentType = "application/octet-stream";
					if (context.Request.Url.Query == "?named")
					{
						response.AddHeader("Content-Disposition", "attachment; filename=\"named.bin\"");
					}
					response.AddHeader("Last-Modified", lastModified.ToString("R"));
					response.ContentLength64 = content.Length - from;
					int half = pauseResponses > 0 ? (content.Length - from) / 2 : 0;
					if (half > 0)
					{
						pauseResponses--;
						response.OutputStream.Write(content, from, half);
						response.OutputStream.Flush();
						Thread.Sleep(400);
					}
					response.OutputStream.Write(content, from + half, content.Length - from - half);
					response.Close();
				}
				catch (Exception)
				{
					response.Abort();
				}
			}
		}

		private string Target(string name)
		{
			return Path.Combine(folder, name);
		}

		[Fact]
		public void ADownloadReportsProgressAndTheFileLandsWithTheServersTime()
		{
			int lastPercent = -1;
			var task = new DownloadFileTask(folder, "a.bin", url, null, DownloadFileExistBehavior.Replace, null);
			task.ProgressChanged += (s, e) => lastPercent = e.ProgressPercentage;
			task.Start();
			Assert.True(task.WaitDone(20000), task.ErrorText);
			Assert.Equal(100, lastPercent);
			Assert.Equal(content, File.ReadAllBytes(Target("a.bin")));
			Assert.Equal(content.Length, task.TotalLength);
			Assert.Equal(lastModified, File.GetLastWriteTimeUtc(Target("a.bin")));
			Assert.False(File.Exists(Target("a.bin.wafdl")));
		}

		[Fact]
		public void ADownloadCancelledFromItsProgressResumesWithARangeOnRestart()
		{
			pauseResponses = 1;
			bool cancel = true;
			var task = new DownloadFileTask(Target("b.bin"), url, null, DownloadFileExistBehavior.Replace, null);
			task.ProgressChanged += (s, e) => { e.Cancel = cancel; cancel = false; };
			task.Start();
			Assert.False(task.WaitDone(20000));
			Assert.True(task.IsCancelled);
			Assert.False(File.Exists(Target("b.bin")));
			long kept = task.DownloadedLength;
			Assert.InRange(kept, 1, content.Length - 1);

			task.Restart();
			Assert.True(task.WaitDone(20000), task.ErrorText);
			Assert.StartsWith("bytes=" + kept + "-", lastRange);
			Assert.Equal(content, File.ReadAllBytes(Target("b.bin")));
		}

		[Fact]
		public void AResumeAfterTheTempFileLostItsTailAsksFromWhereTheFileEnds()
		{
			pauseResponses = 1;
			bool cancel = true;
			var task = new DownloadFileTask(Target("d.bin"), url, null, DownloadFileExistBehavior.Replace, null);
			task.ProgressChanged += (s, e) => { e.Cancel = cancel; cancel = false; };
			task.Start();
			Assert.False(task.WaitDone(20000));
			long kept = task.DownloadedLength / 2;
			using (FileStream temp = File.OpenWrite(Target("d.bin.wafdl")))
			{
				temp.SetLength(kept);
			}

			task.Restart();
			Assert.True(task.WaitDone(20000), task.ErrorText);
			Assert.Equal(content, File.ReadAllBytes(Target("d.bin")));
		}

		[Fact]
		public void ARedirectedDownloadKeepsTheCallersOrTheServersFileName()
		{
			var task = new DownloadFileTask(folder, "c.bin", url.Replace("file.bin", "moved"), null, DownloadFileExistBehavior.Replace, null);
			Assert.True(task.Run(), task.ErrorText);
			Assert.Equal(content, File.ReadAllBytes(Target("c.bin")));

			task = new DownloadFileTask(folder, "c.bin", url.Replace("file.bin", "moved?named"), null, DownloadFileExistBehavior.Replace, null);
			Assert.True(task.Run(), task.ErrorText);
			Assert.Equal(content, File.ReadAllBytes(Target("named.bin")));
			Assert.False(File.Exists(Target("file.bin")));
		}

		[Theory]
		[InlineData(DownloadFileExistBehavior.TimeSizeMatchSkip, "same.bin", false)]
		[InlineData(DownloadFileExistBehavior.Replace, "same.bin", true)]
		[InlineData(DownloadFileExistBehavior.Rename, "same(1).bin", true)]
		public void AnExistingFileIsKeptReplacedOrRenamedAround(DownloadFileExistBehavior behavior, string written, bool downloaded)
		{
			// same size, newer than the server's copy: the skip behaviours keep it
			byte[] old = new byte[content.Length];
			File.WriteAllBytes(Target("same.bin"), old);
			var task = new DownloadFileTask(folder, "same.bin", url, null, behavior, null);
			task.Start();
			Assert.True(task.WaitDone(20000), task.ErrorText);
			Assert.Equal(downloaded ? content : old, File.ReadAllBytes(Target(written)));
			Assert.Equal(behavior != DownloadFileExistBehavior.Replace, File.ReadAllBytes(Target("same.bin")).SequenceEqual(old));
		}

		[Fact]
		public void ExistSkipKeepsAnExistingFileWithoutDownloading()
		{
			File.WriteAllBytes(Target("kept.bin"), new byte[] { 1, 2, 3 });
			var task = new DownloadFileTask(folder, "kept.bin", url, null, DownloadFileExistBehavior.ExistSkip, null);
			Assert.True(task.Run(), task.ErrorText);
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Target("kept.bin")));
		}

		[Fact]
		public void AMissingFileFailsTheTask()
		{
			SyncCompletedEventArgs done = null;
			var task = new DownloadFileTask(folder, "missing.bin", url.Replace("file.bin", "missing.bin"), null, DownloadFileExistBehavior.Replace, null);
			task.Completed += (s, e) => done = e;
			task.Start();
			Assert.False(task.WaitDone(20000));
			Assert.Equal(SyncResult.Failure, done.Result);
			Assert.Contains("404", task.ErrorText);
			Assert.False(File.Exists(Target("missing.bin")));
		}
	}
}

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GALTENEX.Common;
using GALTENEX.Optimization;
using GALTENEX.Optimization.IOS;
using GALTENEX.Optimization.Tasks;
using Xunit;

namespace DataEraser.Tests
{
	// Part 003: job L11 (stream copy helpers: StreamHelper, StreamCopyer, StreamProcessCopyer, GZipHelper).
	public class StreamHelperTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "StreamHelper" + Guid.NewGuid().ToString("N"));
		private readonly byte[] data = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();

		public StreamHelperTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void CopyTasksCopyEveryByteAndReportProgress()
		{
			var dest = new MemoryStream();
			SESyncCompletedEventArgs done = null;
			int last = 0;
			var task = StreamHelper.CopyToAsync(new MemoryStream(data), dest, 4096, (s, e) => done = e, null);
			task.ProgressChanged += (s, e) => last = e.ProgressPercentage;
			task.Start();

			Assert.True(task.WaitDone(20000));
			Assert.Equal(SESyncResult.Success, done.Result);
			Assert.Equal(100, last);
			Assert.Equal(data, dest.ToArray());

			string path = Path.Combine(folder, "sub", "copy.bin");
			var toFile = StreamHelper.CopyToAsync(new MemoryStream(data), path, 65536);
			toFile.Start();
			Assert.True(toFile.WaitDone(20000));
			Assert.True(toFile.IsSuccessCompleted);
			Assert.Equal(data, File.ReadAllBytes(path));

			var fileToFile = new AsyncCopyFileToFile(path, Path.Combine(folder, "copy2.bin"), 1000, null, null);
			fileToFile.Start();
			Assert.True(fileToFile.WaitDone(20000));
			Assert.Equal(data.Length, fileToFile.CopiedLength);
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "copy2.bin")));
		}

		[Fact]
		public void CopyRefusesBadArguments()
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => StreamHelper.CopyTo(new MemoryStream(data), new MemoryStream(), 0));
			Assert.Throws<ArgumentNullException>(() => StreamHelper.CopyToAsync(new MemoryStream(data), (Stream)null));
			Assert.Throws<NotSupportedException>(() => StreamHelper.CopyTo(new MemoryStream(data), new MemoryStream(new byte[1], false)));

			var dest = new MemoryStream();
			StreamHelper.CopyTo(new MemoryStream(data), dest);
			Assert.Equal(data, dest.ToArray());
		}

		private class CopyTask : SEAsyncExecuteTask
		{
			private readonly Stream source, destination;

			public CopyTask(Stream source, Stream destination, SESyncCompletedHandler completed)
				: base(null, null, completed)
			{
				this.source = source;
				this.destination = destination;
			}

			protected override void OnExecute()
			{
				new StreamProcessCopyer(source, destination, this, null, 4096).Excute();
			}
		}

		[Fact]
		public void StreamCopyersCopyAndAProcessCopyerStopsOnAbort()
		{
			var dest = new MemoryStream();
			new StreamCopyer(new MemoryStream(data), dest, 1000).Excute();
			Assert.Equal(data, dest.ToArray());

			SESyncCompletedEventArgs done = null;
			dest = new MemoryStream();
			var task = new CopyTask(new MemoryStream(data), dest, (s, e) => done = e);
			task.Execute();
			Assert.True(task.WaitDone(0));
			Assert.Equal(SESyncResult.Success, done.Result);
			Assert.Equal(100, task.ProgressPercentage);
			Assert.Equal(data, dest.ToArray());

			dest = new MemoryStream();
			task = new CopyTask(new MemoryStream(data), dest, (s, e) => done = e);
			task.Cancel();
			task.Execute();
			Assert.Equal(SESyncResult.Cancelled, done.Result);
			Assert.Equal(0, dest.Length);
		}

		[Fact]
		public void GZipHelperUnpacksAGZipStream()
		{
			var packed = new MemoryStream();
			using (var zip = new GZipStream(packed, CompressionMode.Compress, true))
			{
				zip.Write(data, 0, data.Length);
			}
			packed.Position = 0;

			string path = Path.Combine(folder, "unzipped", "data.bin");
			Assert.True(GZipHelper.UnZipFile(packed, path, null));
			Assert.Equal(data, File.ReadAllBytes(path));
			string bare = "unzipped" + Guid.NewGuid().ToString("N") + ".bin"; // in the current folder
			try
			{
				Assert.True(GZipHelper.UnZipFile(new MemoryStream(packed.ToArray()), bare, null));
				Assert.Equal(data, File.ReadAllBytes(bare));
			}
			finally
			{
				File.Delete(bare);
			}
			Assert.False(GZipHelper.UnZipStream(null, path, null));
			Assert.False(GZipHelper.UnZipStream(new MemoryStream(), "", null));
		}
	}
}

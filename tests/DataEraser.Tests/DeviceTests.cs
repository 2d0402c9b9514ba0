using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GALTENEX.Optimization.IOS;
using Xunit;
using static DataEraser.Tests.TestHelpers;

namespace DataEraser.Tests
{
    /// <summary>P1, P2: the built DataEraser.exe started under Mono against the stand-in device.</summary>
    public partial class ProgramStartTests : IDisposable
    {
        private readonly List<string> output = new List<string>();
        private readonly List<string> folders = new List<string>();

        public void Dispose()
        {
            foreach (string folder in this.folders)
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        private string NewDevice()
        {
            string device = SampleDevice.Make();
            this.folders.Add(device);
            return device;
        }

        private Process Start(string device, string udid, int argCount = 7, string cmd = "1000")
        {
            string work = Path.Combine(Path.GetTempPath(), "dataeraser-run-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            this.folders.Add(work);
            string plist = Path.Combine(work, "cmd.plist");
            File.WriteAllText(plist, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>OperationType</key><integer>1000</integer></dict></plist>");
            string[] args = { "x", "10.3.3", Path.Combine(work, "Backup"), Path.Combine(work, "Photos"), cmd, plist, udid };
            return SampleDevice.StartProgram(device, args.Take(argCount), this.output);
        }

        private int Count(string line)
        {
            lock (this.output)
                return this.output.Count(l => l == line);
        }

        [Fact]
        public void SixArgumentsPrintMinus999AndExit()
        {
            Process process = this.Start(this.NewDevice(), SampleDevice.Udid, 6);
            Assert.True(process.WaitForExit(30000));
            process.WaitForExit();
            Assert.Equal(new[] { "-999" }, this.output);
        }

        [Fact]
        public void FindMyiPhoneOnPrintsMinus37EachSecondUntilTheFactsTurnItOff()
        {
            string device = this.NewDevice();
            SampleDevice.SetFact(device, "FindMyiPhone", true);
            Process process = this.Start(device, SampleDevice.Udid);
            try
            {
                Assert.True(WaitFor(() => this.Count("-37") >= 3, 30), "no -37 each second");
                SampleDevice.SetFact(device, "FindMyiPhone", false);
                Thread.Sleep(2000);
                int afterOff = this.Count("-37");
                Assert.True(WaitFor(() => { lock (this.output) return this.output.Any(l => l != "-37"); }, 20), "the erase did not go on");
                Assert.Equal(afterOff, this.Count("-37"));
            }
            finally
            {
                Stop(process);
            }
        }

        [Fact]
        public void LockedDevicePrintsMinus35()
        {
            string device = this.NewDevice();
            SampleDevice.SetFact(device, "PasswordProtected", true);
            Process process = this.Start(device, SampleDevice.Udid);
            try
            {
                Assert.True(WaitFor(() => this.Count("-35") >= 2, 60), "no -35");
                Assert.Equal(0, this.Count("-37"));
            }
            finally
            {
                Stop(process);
            }
        }

        [Fact]
        public void DeviceWithAnotherUdidIsIgnored()
        {
            string device = this.NewDevice();
            SampleDevice.SetFact(device, "FindMyiPhone", true);
            Process process = this.Start(device, "fedcba9876543210fedcba9876543210fedcba98");
            try
            {
                Thread.Sleep(5000);
                Assert.False(process.HasExited);
                lock (this.output)
                    Assert.Empty(this.output);
            }
            finally
            {
                Stop(process);
            }
        }
    }

    /// <summary>
    /// The device layer (003) against the stand-in: one device for the whole test run, as the stand-in
    /// takes one notification subscription per process and DATAERASER_DEVICE is process-wide.
    /// Tests that need a SmartDevice join [Collection("Device")].
    /// </summary>
    public class DeviceLayerFixture
    {
        public DeviceLayerFixture()
        {
            this.Folder = SampleDevice.Make();
            Environment.SetEnvironmentVariable("DATAERASER_DEVICE", this.Folder);
            ManualResetEvent connected = new ManualResetEvent(false);
            this.Listener = new Listener(SampleDevice.Udid);
            this.Listener.Connect += (s, e) =>
            {
                if (e.ConnectionAction == DeviceConnectAction.Connect)
                {
                    this.Device = e.Device;
                    connected.Set();
                }
            };
            Assert.True(this.Listener.StartListen());
            Assert.True(connected.WaitOne(10000));
        }

        public string Folder { get; private set; }

        public Listener Listener { get; private set; }

        public SmartDevice Device { get; private set; }
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceLayerFixture>
    {
    }

    [Collection("Device")]
    public class DeviceLayerTests
    {
        private readonly DeviceLayerFixture fixture;

        public DeviceLayerTests(DeviceLayerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void FileSystemMangerWritesReadsListsAndDeletesOverAfc()
        {
            byte[] data = { 1, 2, 3, 4, 5 };
            string local = Path.GetTempFileName();
            FileSystemManger fs = new FileSystemManger(this.fixture.Device);
            Assert.True(fs.CreateDirectory("/Test/Sub"));
            Assert.True(fs.ImportFileToDev(data, "/Test/Sub/a.bin"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(this.fixture.Folder, "Media/Test/Sub/a.bin")));
            Assert.Equal(new[] { "/Test/Sub" }, fs.GetDirectories("Test"));
            Assert.Equal(new[] { "/Test/Sub/a.bin" }, fs.GetDirectoriesAllFiles("/Test"));
            Assert.True(fs.ExportFileToPC("/Test/Sub/a.bin", local + ".out"));
            Assert.Equal(data, File.ReadAllBytes(local + ".out"));
            Assert.True(fs.DeleteDirectory("/Test", true));
            Assert.False(fs.DirectoryExists("/Test"));
            Assert.False(fs.ExportFileToPC("/Test/Sub/a.bin", local + ".missing"));
            fs.Dispose();
        }

        [Fact]
        public void OSVersionAndDeviceClassReadWhileTheDeviceRestartsAreReadAgainWhenItIsBack()
        {
            SmartDevice device = null;
            Version versionWhileDown = null;
            string classWhileDown = null;
            ManualResetEvent back = new ManualResetEvent(false);
            DeviceConnectEventHandler restart = (s, e) =>
            {
                if (e.ConnectionAction == DeviceConnectAction.Disconnect && device == null)
                {
                    // the stand-in is down while it reports the disconnection
                    device = new SmartDevice(e.Device.Handle);
                    versionWhileDown = device.OSVersion;
                    classWhileDown = device.DeviceClass;
                }
                else if (e.ConnectionAction == DeviceConnectAction.Connect && device != null)
                {
                    back.Set();
                }
            };
            this.fixture.Listener.Connect += restart;
            try
            {
                File.WriteAllText(Path.Combine(this.fixture.Folder, ".restart"), string.Empty);
                Assert.True(back.WaitOne(30000), "the device did not come back");
            }
            finally
            {
                this.fixture.Listener.Connect -= restart;
            }
            Assert.Equal(new Version(0, 0), versionWhileDown);
            Assert.Equal(string.Empty, classWhileDown);
            Assert.Equal(new Version(10, 3, 3), device.OSVersion);
            Assert.Equal("iPhone", device.DeviceClass);
        }
    }
}

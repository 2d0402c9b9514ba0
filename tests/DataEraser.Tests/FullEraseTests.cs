using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GALTENEX.Serialization;
using Xunit;
using static DataEraser.Tests.TestHelpers;

namespace DataEraser.Tests
{
    /// <summary>P3, P4: the full erase (cmd 1000, resumed after the reboot with 1007) against the stand-in device.</summary>
    public partial class ProgramStartTests
    {
        private string[] Lines()
        {
            lock (this.output)
                return this.output.ToArray();
        }

        /// <summary>The step codes on stdout (progress percentages and the Find My iPhone step's 0 left out).</summary>
        private int[] StepCodes()
        {
            int code = 0;
            return this.Lines().Where(l => int.TryParse(l, out code) && code > 1000).Select(int.Parse).ToArray();
        }

        /// <summary>Waits for the final `WipeData`; tells whether fill files showed up in Media/ws_wipedata meanwhile.</summary>
        private bool WaitForWipeData(string device, int seconds)
        {
            string fill = Path.Combine(device, "Media", "ws_wipedata");
            bool filled = false;
            Assert.True(WaitFor(() =>
            {
                try { filled |= Directory.EnumerateFiles(fill).Any(); } catch (IOException) { }
                return this.Count("WipeData") > 0;
            }, seconds), "no WipeData: " + string.Join(" ", this.Lines()));
            Assert.Equal("WipeData", this.Lines().Last());
            Assert.DoesNotContain("-1000", this.Lines());
            return filled;
        }

        private static NSDictionary Facts(string device)
        {
            using (Stream stream = File.OpenRead(Path.Combine(device, "facts.plist")))
                return PListHelper.LoadPropertyList(stream).ContentDict;
        }

        private static string[] AppIds(string device)
        {
            return ((NSArray)Facts(device)["Apps"]).Cast<NSDictionary>().Select(a => (string)a["CFBundleIdentifier"]).ToArray();
        }

        [Fact]
        public void FullEraseWipesMediaPhotosAppsAndSettingsThenFillsTheFreeSpace()
        {
            string device = this.NewDevice();
            string media = Path.Combine(device, "Media");
            Directory.CreateDirectory(Path.Combine(media, "iTunes_Control/Music/F00"));
            File.WriteAllText(Path.Combine(media, "iTunes_Control/Music/F00/song.mp3"), "song");
            Directory.CreateDirectory(Path.Combine(media, "Books"));
            File.WriteAllText(Path.Combine(media, "Books/book.epub"), "book");
            Process process = this.Start(device, SampleDevice.Udid);
            try
            {
                // after the reset's restore the device restarts and MainClass waits 120 s before the fill
                bool filled = this.WaitForWipeData(device, 240);
                Assert.Equal(new[] { 1001, 1002, 1002, 1003, 1003, 1004, 1005, 1006, 2013 }, this.StepCodes());
                string[] fillProgress = this.Lines().SkipWhile(l => l != "1006").Skip(1).TakeWhile(l => l != "2013").ToArray();
                Assert.Contains("50", fillProgress);
                Assert.Equal("100", fillProgress.Last());
                Assert.True(filled, "no fill files were written");
                Assert.Empty(Directory.GetFiles(media, "*", SearchOption.AllDirectories));
                // the App step empties Downloads and PublicStaging and makes them where they are missing
                Assert.True(Directory.Exists(Path.Combine(media, "Downloads")), "no Media/Downloads");
                Assert.True(Directory.Exists(Path.Combine(media, "PublicStaging")), "no Media/PublicStaging");
                Assert.Equal(new[] { "com.apple.mobilesafari", "com.apple.mobilenotes", "com.apple.MobileSMS" }, AppIds(device));
                Assert.Equal("iPhone", Facts(device)["DeviceName"]);
                string domains = Path.Combine(device, "Domains");
                Assert.Empty(Directory.GetFiles(domains, "*", SearchOption.AllDirectories));
                Assert.True(Directory.Exists(Path.Combine(domains, "AppDomainGroup-group.com.apple.notes")));
            }
            finally
            {
                Stop(process);
            }
        }

        [Fact]
        public void ResumedFullEraseRunsOnlyTheFillStep()
        {
            string device = this.NewDevice();
            Directory.CreateDirectory(Path.Combine(device, "Media/iTunes_Control/iTunes"));
            File.WriteAllText(Path.Combine(device, "Media/iTunes_Control/iTunes/iTunesDB"), "library");
            Process process = this.Start(device, SampleDevice.Udid, cmd: "1007");
            try
            {
                // MainClass waits 60 s for the device to come back first
                bool filled = this.WaitForWipeData(device, 150);
                Assert.Equal(new[] { 1006, 2013 }, this.StepCodes());
                Assert.True(filled, "no fill files were written");
                Assert.Empty(Directory.GetFiles(Path.Combine(device, "Media/ws_wipedata")));
                Assert.Empty(Directory.GetFiles(Path.Combine(device, "Media/DCIM"), "*", SearchOption.AllDirectories));
                Assert.False(Directory.Exists(Path.Combine(device, "Media/iTunes_Control")));
                Assert.Contains("com.example.traveldiary", AppIds(device));
                Assert.True(File.Exists(Path.Combine(device, "Domains/HomeDomain/Library/SMS/sms.db")));
            }
            finally
            {
                Stop(process);
            }
        }

        [Fact]
        public void RestoreRefusedInTheSettingsResetPrintsMinus1000AndTheEraseStops()
        {
            string device = this.NewDevice();
            string facts = Path.Combine(device, "facts.plist");
            Process process = this.Start(device, SampleDevice.Udid);
            try
            {
                // the reset renames the device, sleeps 3 s, then restores: Find My iPhone on makes the restore answer -37
                Assert.True(WaitFor(() => Regex.IsMatch(File.ReadAllText(facts), "<key>DeviceName</key>\\s*<string>iPhone</string>"), 90), "no rename");
                SampleDevice.SetFact(device, "FindMyiPhone", true);
                Assert.True(WaitFor(() => this.Count("-1000") > 0, 30), "no -1000: " + string.Join(" ", this.Lines()));
                Thread.Sleep(3000);
                Assert.Equal(new[] { "1005", "-1000" }, this.Lines().Skip(this.Lines().Length - 2));
                Assert.Equal(0, this.Count("WipeData"));
                Assert.True(File.Exists(Path.Combine(device, "Domains/HomeDomain/Library/SMS/sms.db")));
            }
            finally
            {
                Stop(process);
            }
        }
    }
}

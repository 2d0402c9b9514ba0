using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GALTENEX.Optimization.IOS;
using GALTENEX.Optimization.Tasks;
using Xunit;

namespace DataEraser.Tests
{
    /// <summary>A fresh copy of the sample device (stubs/device) for the MobileDevice stand-in.</summary>
    public static class SampleDevice
    {
        public const string Udid = "0123456789abcdef0123456789abcdef01234567";

        public static string RepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            while (!File.Exists(Path.Combine(dir.FullName, "DataEraser.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static string Make()
        {
            string dest = Path.Combine(Path.GetTempPath(), "dataeraser-device-" + Guid.NewGuid().ToString("N"));
            using (Process make = Process.Start(new ProcessStartInfo("sh", "\"" + Path.Combine(RepoRoot(), "stubs/device/make-device.sh") + "\" \"" + dest + "\"") { UseShellExecute = false }))
            {
                make.WaitForExit();
                Assert.Equal(0, make.ExitCode);
            }
            return dest;
        }

        /// <summary>Sets a boolean fact, replacing facts.plist at once as the stand-in reads it at any time.</summary>
        public static void SetFact(string device, string key, bool value)
        {
            string path = Path.Combine(device, "facts.plist");
            string text = Regex.Replace(File.ReadAllText(path), "(<key>" + key + "</key>\\s*)<(true|false)/>", "$1<" + (value ? "true" : "false") + "/>");
            File.WriteAllText(path + ".new", text);
            File.Replace(path + ".new", path, null);
        }

        /// <summary>The stand-in's backup of the device in DATAERASER_DEVICE into backupDir/UDID; returns that folder.</summary>
        public static string Backup(string backupDir)
        {
            ISEAsyncTask2 task = AppleMobileBackup.Backup(Udid, backupDir, null, null);
            Assert.True(task.WaitDone(60000));
            Assert.Equal(0, task.ErrorCode);
            return Path.Combine(backupDir, Udid);
        }

        /// <summary>Starts the built DataEraser.exe under Mono on the device; its stdout lines, trimmed, go to output.</summary>
        public static Process StartProgram(string device, IEnumerable<string> args, List<string> output)
        {
            string configuration = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            string exe = Path.Combine(RepoRoot(), "DataEraser", "bin", configuration, "net48", "DataEraser.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["DATAERASER_DEVICE"] = device;
            Process process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data.Trim()); };
            process.BeginOutputReadLine();
            return process;
        }
    }

    /// <summary>Waiting, stopping and shell helpers shared by the test files.</summary>
    public static class TestHelpers
    {
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (condition())
                    return true;
            return condition();
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit(10000);
        }

        public static ProcessStartInfo Shell(string script)
        {
            return new ProcessStartInfo("/bin/sh", "-c \"" + script + "\"") { UseShellExecute = false };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GALTENEX.Common.Data;
using GALTENEX.Optimization.IOS;
using Xunit;

namespace DataEraser.Tests
{
    /// <summary>DataEraser.exe started with a partial erase command (2000, 2011, 2012) on a fresh sample device.</summary>
    public sealed class PartEraseRun : IDisposable
    {
        public readonly string Device = SampleDevice.Make();
        public readonly string Work = Path.Combine(Path.GetTempPath(), "dataeraser-part-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> output = new List<string>();
        private readonly List<Process> processes = new List<Process>();

        public PartEraseRun()
        {
            Directory.CreateDirectory(Path.Combine(this.Work, "Photos"));
            foreach (string file in Directory.GetFiles(Path.Combine(this.Device, "Media/PhotoData")))
            {
                Directory.CreateDirectory(Path.Combine(this.Work, "Photos/PhotoData"));
                File.Copy(file, Path.Combine(this.Work, "Photos/PhotoData", Path.GetFileName(file)));
            }
        }

        public string CmdPlist
        {
            get { return Path.Combine(this.Work, "cmd.plist"); }
        }

        public string[] Output
        {
            get { lock (this.output) return this.output.ToArray(); }
        }

        public void WriteCommand(int operation, string deleteType, string clearType = "")
        {
            File.WriteAllText(this.CmdPlist, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>OperationType</key><integer>"
                + operation + "</integer><key>DeleteType</key><dict>" + deleteType + "</dict>" + clearType + "</dict></plist>");
        }

        /// <summary>The front end's backup in BackupDir/UDID, through the stand-in's Backup.</summary>
        public void Backup()
        {
            string previous = Environment.GetEnvironmentVariable("DATAERASER_DEVICE");
            Environment.SetEnvironmentVariable("DATAERASER_DEVICE", this.Device);
            try
            {
                SampleDevice.Backup(Path.Combine(this.Work, "Backup"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DATAERASER_DEVICE", previous);
            }
        }

        public Process StartProcess(string file, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
            this.processes.Add(process);
            return process;
        }

        /// <summary>A stand-in for the front end's AppleMobileBackup, running for the given seconds: the erase waits while it runs.</summary>
        public Process StartAppleMobileBackup(int seconds)
        {
            string backupExe = Path.Combine(this.Work, "AppleMobileBackup");
            File.Copy("/bin/sleep", backupExe);
            Process.Start("chmod", "+x \"" + backupExe + "\"").WaitForExit();
            return this.StartProcess(backupExe, seconds.ToString());
        }

        /// <summary>Runs SQL on a database; database is a path in the device folder.</summary>
        public void Execute(string database, string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(this.Device, database)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        public Process Start(string cmd)
        {
            string[] args = { "x", "10.3.3", Path.Combine(this.Work, "Backup"), Path.Combine(this.Work, "Photos"), cmd, this.CmdPlist, SampleDevice.Udid };
            Process process = SampleDevice.StartProgram(this.Device, args, this.output);
            this.processes.Add(process);
            return process;
        }

        /// <summary>Waits until the output holds a line after the given line; returns that line (null on timeout).</summary>
        public string After(string line, int seconds)
        {
            string next = null;
            TestHelpers.WaitFor(() =>
            {
                string[] lines = this.Output;
                int index = Array.IndexOf(lines, line);
                next = index >= 0 && index + 1 < lines.Length ? lines[index + 1] : null;
                return next != null;
            }, seconds);
            return next;
        }

        public bool WaitFor(string line, int seconds)
        {
            return TestHelpers.WaitFor(() => this.Output.Contains(line), seconds);
        }

        public void Stop()
        {
            foreach (Process process in this.processes)
                TestHelpers.Stop(process);
        }

        public void Dispose()
        {
            this.Stop();
            foreach (string folder in new[] { this.Device, this.Work })
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        /// <summary>The first column of the rows, ordered; database is a path in the device folder, or a full path.</summary>
        public long[] Ids(string database, string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(this.Device, database)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    List<long> ids = new List<long>();
                    while (reader.Read())
                        ids.Add(reader.GetInt64(0));
                    return ids.OrderBy(i => i).ToArray();
                }
            }
        }
    }

    /// <summary>P5, P8 and the empty list: runs that take the stand-in's backup (DATAERASER_DEVICE in this process) run alone.</summary>
    [Collection("Stand-in device")]
    public class PartEraseTests
    {
        private const string Contacts = "Domains/HomeDomain/Library/AddressBook/AddressBook.sqlitedb";
        private const string Sms = "Domains/HomeDomain/Library/SMS/sms.db";
        private const string Notes = "Domains/AppDomainGroup-group.com.apple.notes/NoteStore.sqlite";
        private const string History = "Domains/AppDomain-com.apple.mobilesafari/Library/Safari/History.db";
        private const string Photos = "Media/PhotoData/Photos.sqlite";
        private const string OldNotes = "Domains/HomeDomain/Library/Notes/notes.sqlite";
        private const string Attachment = "Library/SMS/Attachments/4a/10/5D2F6C1E-7A1B-4C2D-9E3F-0A1B2C3D4E5F/IMG_0101.png";

        /// <summary>Whether the attachment is gone from the device, the backup folder and its Manifest.db.</summary>
        private static bool AttachmentGone(PartEraseRun run)
        {
            string backup = Path.Combine(run.Work, "Backup", SampleDevice.Udid);
            return !File.Exists(Path.Combine(run.Device, "Domains/MediaDomain", Attachment))
                && Directory.GetFiles(backup, "*", SearchOption.AllDirectories).All(f => Path.GetFileName(f) != BackupFilesManger.GetBackupFileName("MediaDomain", Attachment))
                && run.Ids(Path.Combine(backup, "Manifest.db"), "select count(*) from Files where relativePath = '" + Attachment + "'").Single() == 0;
        }

        [Fact]
        public void Command2000DeletesTheChosenRowsScrubsTheirTextAndRestores()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                run.Backup();
                run.WriteCommand(2000, "<key>contact</key><array><integer>1</integer><integer>2</integer></array>"
                    + "<key>sms</key><array><dict><key>ThreadId</key><integer>1</integer></dict>"
                    + "<dict><key>MessageId</key><integer>4</integer><key>ThreadId</key><integer>2</integer></dict></array>"
                    + "<key>note</key><array><integer>3</integer></array>"
                    + "<key>photo</key><array><string>Media/DCIM/100APPLE/IMG_0001.JPG</string></array>"
                    + "<key>safarihistory</key><array><string>https://news.example.com/today</string></array>"
                    + "<key>smsattachment</key><array><string>~/" + Attachment + "</string></array>");
                run.Start("2000");
                Assert.Equal("0", run.After("2009", 120));
                run.Stop();
                Assert.Equal(new[] { "2001", "0", "2002", "0", "2003", "0", "2004", "0", "2005", "0", "2006", "0", "2007", "0", "2008", "0", "2009", "0" }, run.Output.Take(18));

                Assert.Equal(new long[] { 3 }, run.Ids(Contacts, "select ROWID from ABPerson"));
                Assert.Equal(new long[] { 2 }, run.Ids(Sms, "select ROWID from chat"));
                Assert.Equal(new long[] { 3 }, run.Ids(Sms, "select ROWID from message"));
                Assert.Equal(new long[] { 3 }, run.Ids(Sms, "select message_id from chat_message_join"));
                Assert.Equal(new long[] { 4 }, run.Ids(Notes, "select Z_PK from ZICCLOUDSYNCINGOBJECT where Z_ENT = 7"));
                Assert.Equal(new long[] { 1, 3 }, run.Ids(History, "select id from history_items"));
                // the photo leaves the device and the library copy that 2011 imports, which is scrubbed too
                Assert.Equal(new long[] { 2 }, run.Ids(Photos, "select Z_PK from ZGENERICASSET"));
                Assert.Equal(new long[] { 2 }, run.Ids(Path.Combine(run.Work, "Photos/PhotoData/Photos.sqlite"), "select Z_PK from ZGENERICASSET"));
                Assert.DoesNotContain("deleted_remnant", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(run.Work, "Photos/PhotoData/Photos.sqlite"))));
                Assert.False(File.Exists(Path.Combine(run.Device, "Media/DCIM/100APPLE/IMG_0001.JPG")));
                Assert.True(File.Exists(Path.Combine(run.Device, "Media/DCIM/100APPLE/IMG_0002.JPG")));
                Assert.True(AttachmentGone(run));
                string text = string.Concat(new[] { Contacts, Sms, Notes, History }.Select(d => Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(run.Device, d)))));
                foreach (string gone in new[] { "Anna", "Carlos", "Are we still meeting", "see you at the cafe", "Shopping list", "milk, bread", "remnant", "news.example.com", "Nice, thanks!" })
                    Assert.DoesNotContain(gone, text);
                foreach (string kept in new[] { "Eva", "photo of the boat", "Trip ideas", "maps.example.net" })
                    Assert.Contains(kept, text);
            }
        }

        [Fact]
        public void Command2000DeletesAThreadWithAllItsAttachments()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                // thread 2 holds a second attachment, on message 4
                run.Execute(Sms, "insert into attachment (ROWID, guid, filename) values (2, 'ATT-0002', '~/Library/SMS/Attachments/4a/10/IMG_0102.png');"
                    + "insert into message_attachment_join values (4, 2)");
                run.Backup();
                run.WriteCommand(2000, "<key>sms</key><array><dict><key>ThreadId</key><integer>2</integer></dict></array>");
                run.Start("2000");
                Assert.Equal("0", run.After("2009", 120));
                run.Stop();

                Assert.Equal(new long[] { 1 }, run.Ids(Sms, "select ROWID from chat"));
                Assert.Empty(run.Ids(Sms, "select ROWID from attachment"));
            }
        }

        [Fact]
        public void Command2000ScrubsTheBodiesOfDeletedNotesInAnOldFormatNoteDatabase()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                // erasing deleted notes; notes.sqlite of older iOS in the backup: note 1 is deleted, its body is row 2; note 2's body is row 1
                Directory.CreateDirectory(Path.Combine(run.Device, Path.GetDirectoryName(OldNotes)));
                run.Execute(OldNotes, "create table ZNOTE (Z_PK INTEGER PRIMARY KEY, ZDELETEDFLAG INTEGER, ZBODY INTEGER);"
                    + "create table ZNOTEBODY (Z_PK INTEGER PRIMARY KEY, ZOWNER INTEGER, ZCONTENT TEXT);"
                    + "insert into ZNOTE values (1, 1, 2); insert into ZNOTE values (2, 0, 1);"
                    + "insert into ZNOTEBODY values (1, 2, 'kept'); insert into ZNOTEBODY values (2, 1, 'deleted')");
                run.Backup();
                run.WriteCommand(2000, string.Empty, "<key>EraserDataType</key><array><string>note</string></array>");
                run.Start("2000");
                Assert.Equal("0", run.After("2009", 120));
                run.Stop();

                Assert.Equal(new long[] { 2 }, run.Ids(OldNotes, "select Z_PK from ZNOTE"));
                Assert.Equal(new long[] { 1 }, run.Ids(OldNotes, "select Z_PK from ZNOTEBODY"));
            }
        }

        [Fact]
        public void PhotoDaoLinksAPhotoToAnAlbumAndDeletesAnAlbumWithItsOwnLinks()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                // album 1 holds photos 1 and 2 (Z_23ASSETS); album 2 gets photo 1
                string db = Path.Combine(run.Device, Photos);
                run.Execute(Photos, "insert into ZGENERICALBUM (Z_PK, Z_ENT, ZKIND, ZTITLE) values (2, 24, 2, 'Boats')");
                PhotoDao dao = new PhotoDao(db, db, new Version(10, 3, 3), AlbumCategory.Library);
                using (SqliteHelper helper = dao.GetSqliteHelper(false))
                    Assert.True(dao.AddPhotoToAlbum(1, 2, helper));
                Assert.True(dao.DeleteAlbum(1));

                Assert.Equal(new long[] { 2 }, run.Ids(Photos, "select Z_23ALBUMS from Z_23ASSETS"));
                Assert.Equal(new long[] { 1 }, run.Ids(Photos, "select Z_30ASSETS from Z_23ASSETS"));
            }
        }

        [Fact]
        public void ClearTypeClearsAllMessagesWithTheirAttachmentsAndAllPhotos()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                run.Backup();
                run.WriteCommand(2000, string.Empty, "<key>ClearType</key><array><string>sms</string><string>photo</string></array>");
                run.Start("2000");
                Assert.Equal("0", run.After("2009", 120));
                run.Stop();

                Assert.Empty(run.Ids(Sms, "select ROWID from message"));
                Assert.True(AttachmentGone(run));
                Assert.Empty(run.Ids(Photos, "select Z_PK from ZGENERICASSET"));
                Assert.Empty(Directory.GetFiles(Path.Combine(run.Device, "Media/DCIM/100APPLE")));
            }
        }

        [Fact]
        public void EmptyDeleteListErasesNothingAndRefusesTheRestore()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                run.WriteCommand(2000, "<key>contact</key><array/>");
                run.Start("2000");
                Assert.True(run.WaitFor("-2000", 120));
                Thread.Sleep(1000);
                Assert.Equal(new[] { "2001", "0", "2002", "0", "2003", "0", "2004", "0", "2005", "0", "2006", "0", "2007", "0", "2008", "0", "-2000" }, run.Output);
            }
        }

        [Fact]
        public void Command2222StopsTheEraseWaitingForTheBackup()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                // the erase waits while the front end's AppleMobileBackup runs
                Process backup = run.StartAppleMobileBackup(60);
                run.WriteCommand(2000, "<key>contact</key><array><integer>1</integer></array>");
                Process program = run.Start("2000");
                Thread.Sleep(10000);
                File.WriteAllText(run.CmdPlist, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>OperationType</key><integer>2222</integer></dict></plist>");
                Thread.Sleep(3000);
                backup.Kill();
                Thread.Sleep(8000);
                Assert.False(program.HasExited);
                Assert.Empty(run.Output);
            }
        }

        [Fact]
        public void Command2222StopsTheFindMyiPhoneStepRetrying()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                // Find My iPhone goes on while the erase waits for the backup: the step prints -37 and retries every 5 s
                Process backup = run.StartAppleMobileBackup(60);
                run.WriteCommand(2000, "<key>contact</key><array><integer>1</integer></array>");
                run.Start("2000");
                Thread.Sleep(10000);
                SampleDevice.SetFact(run.Device, "FindMyiPhone", true);
                backup.Kill();
                Assert.True(run.WaitFor("-37", 30));
                File.WriteAllText(run.CmdPlist, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>OperationType</key><integer>2222</integer></dict></plist>");
                Thread.Sleep(8000);
                int printed = run.Output.Count(l => l == "-37");
                Thread.Sleep(12000);
                Assert.Equal(printed, run.Output.Count(l => l == "-37"));
            }
        }
    }

    /// <summary>P6: command 2011, after the device came back, imports the photo library.</summary>
    public class PartEraseImportPhotoTests
    {
        [Fact]
        public void Command2011ImportsThePhotoLibrary()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                run.WriteCommand(2000, string.Empty);
                string library = Path.Combine(run.Device, "Media/PhotoData/Photos.sqlite");
                File.Delete(library);
                run.Start("2011");
                Assert.Equal("0", run.After("2011", 180));
                Assert.Equal(File.ReadAllBytes(Path.Combine(run.Work, "Photos/PhotoData/Photos.sqlite")), File.ReadAllBytes(library));
            }
        }
    }

    /// <summary>P7: command 2012 fills the free space, reports its progress and removes the fill.</summary>
    public class PartEraseFillTests
    {
        [Fact]
        public void Command2012FillsTheFreeSpaceAndCleansUp()
        {
            using (PartEraseRun run = new PartEraseRun())
            {
                run.WriteCommand(2000, string.Empty);
                run.Start("2012");
                Assert.True(run.WaitFor("0", 240));
                Assert.Equal("2013", run.After("0", 10));
                Assert.Equal("2012", run.Output.First());
                Assert.Contains("50", run.Output);
                Assert.Contains("100", run.Output);
                Assert.False(Directory.Exists(Path.Combine(run.Device, "Media/ws_wipedata")));
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using GALTENEX.Optimization.IOS;
using Xunit;
using static DataEraser.Tests.TestHelpers;

namespace DataEraser.Tests
{
    // Part 003, P5/P8: CmdAnalyze reads the command plist the front end writes.
    public class CmdAnalyzeTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "cmd" + Guid.NewGuid().ToString("N") + ".plist");

        public void Dispose()
        {
            File.Delete(path);
        }

        private void Write(int operation, string body)
        {
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>"
                + "<key>OperationType</key><integer>" + operation + "</integer>" + body + "</dict></plist>");
        }

        [Fact]
        public void PrivacyEraseCommandFillsListsAndKindsAndCancelStops()
        {
            Write(2000, "<key>ClearType</key><array><string>contact</string></array>"
                + "<key>EraserDataType</key><array><string>callhistory</string><string>bookmark</string></array>"
                + "<key>DeleteType</key><dict>"
                + "<key>callhistory</key><array><integer>4</integer></array>"
                + "<key>note</key><array><integer>7</integer><integer>9</integer></array>"
                + "<key>photo</key><array><string>Media/DCIM/100APPLE/IMG_0001.JPG</string></array>"
                + "<key>safarihistory</key><array><string>https://example.com/</string></array>"
                + "<key>sms</key><array><dict><key>MessageId</key><integer>12</integer><key>ThreadId</key><integer>3</integer></dict>"
                + "<dict><key>ThreadId</key><integer>5</integer></dict></array>"
                + "<key>smsattachment</key><array><string>Library/SMS/Attachments/a.jpg</string></array>"
                + "</dict>");
            int cancels = 0;
            CmdAnalyze cmd = new CmdAnalyze(path);
            cmd.StartCheck(() => cancels++);
            try
            {
                Assert.True(WaitFor(() => cmd.attachlist.Count == 1, 10));
                Assert.True(cmd.isCheckAllContacts);
                Assert.False(cmd.isCheckAllNotes);
                Assert.Equal(new[] { "contact" }, cmd.clearlist);
                Assert.Equal(new[] { "callhistory", "bookmark" }, cmd.eraserlist);
                Assert.Equal(WipeSomeCategory.CallHistory | WipeSomeCategory.SafariBookmark, cmd.CheckDeleteKinds);
                Assert.Equal(ClearUpType.Contact | ClearUpType.CallHistory | ClearUpType.Note | ClearUpType.Photo
                    | ClearUpType.BrowserHistory | ClearUpType.SMS | ClearUpType.SmsAttach, cmd.CheckPrivacyKinds);
                Assert.Equal(4, (int)cmd.callhistoryList.Single().Id);
                Assert.Equal(new[] { 7, 9 }, cmd.notelist.Cast<NoteItem>().Select(n => n.Id));
                Assert.Equal("Media/DCIM/100APPLE/IMG_0001.JPG", cmd.photolist.Single().Path);
                Assert.Equal("https://example.com/", ((BrowserHistory)cmd.safarihistorylist.Single()).Url);
                Assert.Equal(12, ((IOSSmsItem)cmd.smsitemlist.Single()).record.msg_id);
                Assert.Equal(3, ((IOSSmsItem)cmd.smsitemlist.Single()).record.chat_id);
                Assert.Equal(5, ((ThreadItem)cmd.smsthreadlist.Single()).Id);

                Write(2222, string.Empty);
                Assert.True(WaitFor(() => cancels == 1, 10));
                Assert.Empty(cmd.notelist);
                Assert.Equal(WipeSomeCategory.None, cmd.CheckDeleteKinds);
            }
            finally
            {
                cmd.Cancel();
            }
        }

        [Fact]
        public void TheCommandIsReadWhileItsWriterStillHoldsTheFile()
        {
            Write(2000, "<key>EraserDataType</key><array><string>callhistory</string></array>");
            CmdAnalyze cmd = new CmdAnalyze(path);
            using (new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                cmd.GetCheckCmd();
            }
            Assert.Equal(new[] { "callhistory" }, cmd.eraserlist);
        }
    }
}

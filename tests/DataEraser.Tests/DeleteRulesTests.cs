using System;
using System.Collections;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using GALTENEX.Optimization;
using GALTENEX.Optimization.IOS;
using Xunit;

namespace DataEraser.Tests
{
    // Part 003, P5: the deleting rules of the privacy erase (ContactDB, MessageDB, NoteDB,
    // SafariHistoryFile through IOSClearUpManager.Delete) on small databases in a backup folder.
    public class DeleteRulesTests : IDisposable
    {
        private const string Udid = "0123456789abcdef0123456789abcdef01234567";
        private readonly string backupDir = Path.Combine(Path.GetTempPath(), "DeleteRules" + Guid.NewGuid().ToString("N"));
        private readonly SafeIOSDevice device;

        public DeleteRulesTests()
        {
            Directory.CreateDirectory(backupDir);
            // the databases only ask the device for its backup folder, UDID and iOS version
            SmartDevice smart = (SmartDevice)FormatterServices.GetUninitializedObject(typeof(SmartDevice));
            typeof(SmartDevice).GetField("udid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(smart, Udid);
            typeof(SmartDevice).GetField("osVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(smart, new Version(10, 3, 3));
            device = new SafeIOSDevice(smart, "10.3.3", backupDir, backupDir);
        }

        public void Dispose()
        {
            device.Dispose();
            Directory.Delete(backupDir, true);
        }

        // a database of the backup (iOS 10 layout: "<first two>/<name>") made from SQL
        private string Database(string name, string sql)
        {
            string path = Path.Combine(backupDir, Udid, name.Substring(0, 2), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            return path;
        }

        private static long Count(string path, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    return Convert.ToInt64(cmd.ExecuteScalar());
                }
            }
        }

        private SESyncResult Delete(ClearUpType type, ICollection chosen)
        {
            SESyncResult result = SESyncResult.Unknown;
            ManualResetEvent done = new ManualResetEvent(false);
            device.ClearUpManager.Delete(type, chosen, (s, e) => { result = e.Result; done.Set(); }, null);
            Assert.True(done.WaitOne(20000));
            return result;
        }

        [Fact]
        public void ChosenContactsLeaveTheAddressBook()
        {
            string book = Database("31bb7ba8914766d4ba40d6dfb6113c8b614be442",
                "CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY, ExternalIdentifier TEXT, StoreID INTEGER, guid TEXT);"
                + "INSERT INTO ABPerson VALUES (1, NULL, 0, 'a'), (2, NULL, 0, 'b');"
                + "CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, value TEXT);"
                + "INSERT INTO ABMultiValue VALUES (10, 1, '+1 555 0100'), (20, 2, '+1 555 0200');"
                + "CREATE TABLE ABMultiValueEntry (parent_id INTEGER, value TEXT);"
                + "INSERT INTO ABMultiValueEntry VALUES (10, 'Street'), (20, 'Road');"
                + "CREATE TABLE ABGroupMembers (member_id INTEGER);"
                + "CREATE TABLE ABPersonFullTextSearch_content (docid INTEGER);"
                + "CREATE TABLE ABPersonFullTextSearch_docsize (docid INTEGER);"
                + "CREATE TABLE ABPersonSearchKey (person_id INTEGER);"
                + "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT);"
                + "INSERT INTO _SqliteDatabaseProperties VALUES ('__CPRecordSequenceNumber', '5');");
            string images = Database("cd6702cea29fe89cf280a76794405adb17f9a0ee",
                "CREATE TABLE ABThumbnailImage (record_id INTEGER);"
                + "CREATE TABLE ABFullSizeImage (record_id INTEGER);"
                + "INSERT INTO ABFullSizeImage VALUES (1), (2);");

            Assert.Equal(SESyncResult.Success, Delete(ClearUpType.Contact, new[] { new Contact { Id = 1 } }));

            Assert.Equal(2, Count(book, "SELECT ROWID FROM ABPerson"));
            Assert.Equal(20, Count(book, "SELECT UID FROM ABMultiValue"));
            Assert.Equal(1, Count(book, "SELECT count(*) FROM ABMultiValueEntry"));
            Assert.Equal(2, Count(images, "SELECT record_id FROM ABFullSizeImage"));
        }

        [Fact]
        public void ChosenMessagesAndThreadsLeaveTheMessages()
        {
            string sms = Database("3d0d7e5fb2ce288813306e4d4636395e047a3d28",
                "CREATE TABLE message (ROWID INTEGER PRIMARY KEY, text TEXT);"
                + "INSERT INTO message VALUES (1, 'hello'), (2, 'bye'), (3, 'other thread');"
                + "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY);"
                + "INSERT INTO chat VALUES (1), (2);"
                + "CREATE TABLE chat_message_join (chat_id INTEGER, message_id INTEGER);"
                + "INSERT INTO chat_message_join VALUES (1, 1), (1, 2), (2, 3);"
                + "CREATE TABLE chat_handle_join (chat_id INTEGER, handle_id INTEGER);"
                + "INSERT INTO chat_handle_join VALUES (1, 1), (2, 2);"
                + "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY);"
                + "CREATE TABLE message_attachment_join (message_id INTEGER, attachment_id INTEGER);");

            Assert.Equal(SESyncResult.Success, Delete(ClearUpType.SMS, new[] { new IOSSmsItem(new SESmsItem { msg_id = 2, chat_id = 1 }) }));
            Assert.Equal(1, Count(sms, "SELECT count(*) FROM message WHERE ROWID = 1"));
            Assert.Equal(0, Count(sms, "SELECT count(*) FROM chat_message_join WHERE message_id = 2"));

            Assert.Equal(SESyncResult.Success, Delete(ClearUpType.SMS, new[] { new ThreadItem(new SESmsThread { chat_id = 2 }, false) }));
            Assert.Equal(1, Count(sms, "SELECT ROWID FROM chat"));
            Assert.Equal(1, Count(sms, "SELECT ROWID FROM message"));
            Assert.Equal(1, Count(sms, "SELECT chat_id FROM chat_handle_join"));
        }

        [Fact]
        public void ChosenNotesLeaveTheNoteStore()
        {
            string store = Database("4f98687d8ab0d6d1a371110e6b7300f6e465bef2",
                "CREATE TABLE ZICCLOUDSTATE (Z_PK INTEGER PRIMARY KEY, Z_OPT INTEGER, ZINCLOUD INTEGER, ZCURRENTLOCALVERSION INTEGER);"
                + "INSERT INTO ZICCLOUDSTATE VALUES (1, 1, 0, 1), (2, 1, 0, 1);"
                + "CREATE TABLE ZICNOTEDATA (Z_PK INTEGER PRIMARY KEY, ZDATA BLOB, ZNOTE INTEGER);"
                + "INSERT INTO ZICNOTEDATA VALUES (1, NULL, 7), (2, NULL, 8);"
                + "CREATE TABLE ZICCLOUDSYNCINGOBJECT (Z_PK INTEGER PRIMARY KEY, ZNOTEDATA INTEGER, ZMARKEDFORDELETION INTEGER,"
                + " ZMEDIA INTEGER, ZNOTE INTEGER, ZTHUMBNAILATTACHMENTIDENTIFIER TEXT, ZCREATIONDATE REAL, ZMODIFICATIONDATE1 REAL,"
                + " ZIDENTIFIER TEXT, ZFILENAME TEXT, ZTITLE1 TEXT, ZCLOUDSTATE INTEGER, ZISPASSWORDPROTECTED INTEGER, ZPASSWORDHINT TEXT,"
                + " ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB);"
                + "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, ZNOTEDATA, ZMARKEDFORDELETION, ZTITLE1, ZCLOUDSTATE, ZISPASSWORDPROTECTED)"
                + " VALUES (7, 1, 0, 'shopping', 1, 0), (8, 2, 0, 'travel', 2, 0);");

            Assert.Equal(SESyncResult.Success, Delete(ClearUpType.Note, new[] { new NoteItem { Id = 7 } }));

            Assert.Equal(8, Count(store, "SELECT Z_PK FROM ZICCLOUDSYNCINGOBJECT"));
            Assert.Equal(8, Count(store, "SELECT ZNOTE FROM ZICNOTEDATA"));
            Assert.Equal(4, Count(store, "SELECT Z_OPT FROM ZICCLOUDSTATE WHERE Z_PK = 1"));
        }

        [Fact]
        public void ChosenPagesLeaveTheSafariHistory()
        {
            string history = Database("e74113c185fd8297e140cfcf9c99436c5cc06b57",
                "CREATE TABLE history_items (id INTEGER PRIMARY KEY, url TEXT);"
                + "INSERT INTO history_items VALUES (1, 'https://a.example/'), (2, 'https://b.example/');"
                + "CREATE TABLE history_visits (id INTEGER PRIMARY KEY, history_item INTEGER);"
                + "INSERT INTO history_visits VALUES (1, 1), (2, 1), (3, 2);");

            Assert.Equal(SESyncResult.Success, Delete(ClearUpType.BrowserHistory, new[] { new BrowserHistory { Url = "https://a.example/" } }));

            Assert.Equal(2, Count(history, "SELECT id FROM history_items"));
            Assert.Equal(3, Count(history, "SELECT id FROM history_visits"));
        }
    }
}

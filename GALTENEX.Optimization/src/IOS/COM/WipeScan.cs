/*
 * Reads and matches data from an unpacked device backup: contacts, messages, call history, photos
 * and Safari bookmarks. GetBackupPaths resolves the SQLite database files for a data type, and
 * that resolution depends on the iOS major version. The Is*Exsit methods check whether an item
 * reported by a scan still exists in the backup. Most of them query a "_get" copy of a database
 * file, made by IOSUtils.TransFile. Contact matching normalizes phone numbers into several
 * variants with and without the country calling code. That calling code is found through Country,
 * which defaults to the machine's region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace GALTENEX.Optimization.IOS.COM
{
    public class WipeScan
    {
        /// <summary>
        /// Backup data for this device is looked for in a folder named by the device UDID, inside
        /// the device's backup directory. The two cache lists start empty and are filled on demand
        /// by GetFilterListInfo.
        /// </summary>
        public WipeScan(SmartDevice dev)
        {
            backupDir = Path.Combine(dev.BackupDir, dev.UDID);
            iPhonedev = dev;
            ListContacts = new List<ContactItem>();
            ListContacts.Clear();
            ListSmsThread = new List<SESmsThread>();
            ListSmsThread.Clear();
            Country = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }



        /// <summary>
        /// Assigned in the constructor and exposed read-only through Backuppath.
        /// </summary>
        string backupDir = string.Empty;
        SmartDevice iPhonedev = null;
        /// <summary>
        /// Contacts cache used for resolving names. It is replaced only when empty, so once filled
        /// it stays for the life of this instance.
        /// </summary>
        public List<ContactItem> ListContacts = null;
        public List<SESmsThread> ListSmsThread = null;
        /// <summary>
        /// Two-letter region code used to choose the calling-code prefix for phone number variants.
        /// </summary>
        public string Country="";
        public string Backuppath
        {
            get
            {
                return backupDir;
            }
        }

        /// <summary>
        /// Returns the full paths of the existing database files that WipeDelData lists for the
        /// data type. Names that cannot be found are left out, so the result may be empty.
        /// </summary>
        public static List<string> GetBackupPaths(RecoverDataType datatype, int osMajor, string Backuppath, string PhotoDirpath = "")
        {
            List<string> listsrc = new List<string>();
            listsrc.Clear();
            string filesql = string.Empty;
            List<string> dbnames = WipeDelData.GetBackupSqlitedbname(datatype, osMajor, false);
            foreach (string dbname in dbnames)
            {
                if (datatype == RecoverDataType.SE_Photos)
                {
                    // From iOS 6 on, photo databases are looked up in PhotoDirpath and skipped if
                    // absent. A file there that fails the SQLite check is blanked, which makes the
                    // existence test below fail.
                    if (osMajor > 5)
                    {
                        filesql = Path.Combine(PhotoDirpath, dbname);
                        if (!File.Exists(filesql))
                        {
                            continue;
                        }
                        else if (!SQLiteHelper.IsSqliteFile(filesql))
                        {
                            filesql = string.Empty;
                        }
                    }
                    else
                    {
                        filesql = Path.Combine(Backuppath, dbname);
                    }
                }
                else
                {
                    filesql = Path.Combine(Backuppath, dbname);
                }
                // From iOS 10 on, backups store each file in a subfolder named by the first two
                // characters of its name. For example, "ab12…" is looked up under
                // Backuppath\ab\ab12…. This assumes names of at least two characters.
                if (!File.Exists(filesql))
                {
                    if (osMajor >= 10)
                    {
                        string hashheader = dbname.Substring(0, 2);
                        filesql = Path.Combine(Path.Combine(Backuppath, hashheader), dbname);
                    }
                }
                if (File.Exists(filesql))
                {
                    listsrc.Add(filesql);
                }
            }
            return listsrc;
        }

        /// <summary>
        /// Fills the caches only when they are empty. Contacts are loaded for All, Message,
        /// CallHistory and Contact. SMS threads are loaded for All and Message only, from
        /// MessageDB. It always returns true.
        /// </summary>
        private bool GetFilterListInfo(RecoverDataType datatype)
        {
            bool bret = true;
            switch (datatype)
            {
                case RecoverDataType.SE_All:
                case RecoverDataType.SE_Message:
                case RecoverDataType.SE_CallHistory:
                case RecoverDataType.SE_Contact:
                    {
                        if (ListContacts.Count <= 0)
                        {
                            ListContacts = WipeScan.GetAllContacts(Backuppath);
                        }
                    }
                    break;
                default:
                    break;
            }
            if (ListSmsThread.Count <= 0)
            {
                if (datatype == RecoverDataType.SE_All || datatype == RecoverDataType.SE_Message)
                {
                    MessageDB msgdb = new MessageDB(this.iPhonedev);
                    ListSmsThread = msgdb.GetAllSmsThread();
                }
            }
            return bret;
        }

        /// <summary>
        /// Reads a native ScanContact structure from the pointer and logs its name and phone
        /// numbers. The name parts are joined in last, middle, first order with no separator, and
        /// the company is used when all three are empty. A zero pointer returns false.
        /// </summary>
        private bool GetScanContact(System.IntPtr scaninfo)
        {
            bool bret = true;
            try
            {
                if (scaninfo == System.IntPtr.Zero)
                {
                    return false;
                }
                ScanContact scCon = (ScanContact)Marshal.PtrToStructure(scaninfo, typeof(ScanContact));
                string fullname = string.Empty;

                if (string.IsNullOrEmpty(scCon.bstrLastName)
                   && string.IsNullOrEmpty(scCon.bstrMiddleName)
                   && string.IsNullOrEmpty(scCon.bstrFirstName))
                {
                    fullname = scCon.bstrCompany;
                }
                else
                {
                    fullname = scCon.bstrLastName + scCon.bstrMiddleName + scCon.bstrFirstName;
                }
                Loger.WriteLine("名称：" + fullname + ", 电话号码：" + scCon.PhoneNumbers, LogerLevel.Error);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetScanContact failed: " + ex.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Reads a native ScanCalendarReminder and logs it. Calendar entries show start and end
        /// dates, and every other type shows the trigger date. A zero pointer returns false.
        /// </summary>
        private bool GetScanCalendarReminder(System.IntPtr scaninfo)
        {
            bool bret = true;
            try
            {
                if (scaninfo == System.IntPtr.Zero)
                {
                    return false;
                }
                ScanCalendarReminder scCal = (ScanCalendarReminder)Marshal.PtrToStructure(scaninfo, typeof(ScanCalendarReminder));
                if (scCal.eType == CalendarOrReminderType.Calendar)
                {
                    Loger.WriteLine("开始时间：" + scCal.bstrStartDate + ", 结束时间：" + scCal.bstrEndDate + ", 内容：" + scCal.bstrNote, LogerLevel.Error);
                }
                else
                {
                    Loger.WriteLine("事件触发时间：" + scCal.bstrDate + ", 内容：" + scCal.bstrNote, LogerLevel.Error);
                }

            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetScanContact failed: " + ex.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// A non-positive value gives default(DateTime). On iOS 5 and earlier, SYSTEM_SMS values go
        /// through the helper named for 1970. Every other case goes through the helper named for
        /// 2001.
        /// </summary>
        private DateTime GetSmsDateTime(long SmsDate, SmsType sType)
        {
            DateTime ret = new DateTime();
            if (SmsDate <= 0)
            {
                return ret;
            }
            if (iPhonedev.OSVersion.Major <= 5)
            {
                if (sType == SmsType.SYSTEM_SMS)
                {
                    ret = IOSUtils.DateTimeFrom1970_8(SmsDate);
                }
                else
                {
                    ret = IOSUtils.DateTimeFrom2001_8(SmsDate);
                }
            }
            else
            {
                ret = IOSUtils.DateTimeFrom2001_8(SmsDate);
            }
            return ret;
        }

        /// <summary>
        /// Resolves each comma-separated address to a contact name. Each name is prepended, so the
        /// order is reversed and there is a trailing comma: for example, "a,b" yields
        /// "nameB,nameA,". If an exception occurs, the raw input is returned.
        /// </summary>
        private string GetChatName(String chatphones)
        {
            string chatname = string.Empty;
            string result = string.Empty;
            try
            {
                string[] chatphoneArray = chatphones.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (chatphoneArray != null && chatphoneArray.Length > 0)
                {
                    foreach (string phone in chatphoneArray)
                    {
                        chatname = GetContactName(ListContacts, Country, phone) + "," + chatname;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetChatName failed: " + ex.Message, LogerLevel.Error);
                chatname = chatphones;
            }
            return chatname;
        }

        /// <summary>
        /// Builds one ContactItem per row of the person and multi-value join. A person with several
        /// stored values therefore gives several items with the same name. If the "_get" file
        /// cannot be produced or opened, the list is empty.
        /// </summary>
        public static List<ContactItem> GetAllContacts(string Backuppath)
        {
            List<ContactItem> ListContacts = new List<ContactItem>();
            ListContacts.Clear();
            string AddressBook = @"31bb7ba8914766d4ba40d6dfb6113c8b614be442";
            string filepath = Path.Combine(Backuppath, AddressBook);

            string filepathget = filepath + "_get";
            // The database is always re-transferred to the "_get" path before reading, and queries
            // run only against that copy.
            IOSUtils.TransFile(filepath, filepathget, false);
            if (!File.Exists(filepathget))
            {
                return ListContacts;
            }
            string strsql = @"select a.Last, a.Middle, a.First, a.Organization, b.value from ABPerson as a, ABMultiValue as b  where a.ROWID = b.record_id";
            SQLiteConnection conn;
            if (SQLiteHelper.OpenSQLite(filepathget, out conn))
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(strsql, conn))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string phonename = string.Empty;
                                string fullname = string.Empty;
                                // The name is built as Last, Middle and First joined by single
                                // spaces, skipping NULL parts. For example, Last "Lee" with First
                                // "Ann" gives "Lee Ann". Organization is used only when all three
                                // parts are NULL or empty.
                                if (!reader.IsDBNull(0))
                                {
                                    fullname = fullname + reader.GetString(0);
                                }
                                if (!reader.IsDBNull(1))
                                {
                                    if (!string.IsNullOrEmpty(fullname))
                                    {
                                        fullname = fullname + " ";
                                    }
                                    fullname = fullname + reader.GetString(1);
                                }
                                if (!reader.IsDBNull(2))
                                {
                                    if (!string.IsNullOrEmpty(fullname))
                                    {
                                        fullname = fullname + " ";
                                    }
                                    fullname = fullname + reader.GetString(2);
                                }
                                if (string.IsNullOrEmpty(fullname))
                                {
                                    if (!reader.IsDBNull(3))
                                    {
                                        fullname = reader.GetString(3);
                                    }
                                }
                                if (!reader.IsDBNull(4))
                                {
                                    phonename = reader.GetString(4);
                                    // Non-breaking spaces and hyphens are removed, then ordinary
                                    // spaces. For example, "555-12 34" becomes "5551234", which
                                    // matches the normalization in IsContactExsit.
                                    phonename = System.Text.RegularExpressions.Regex.Replace(phonename, @"[\u00A0-]", string.Empty);
                                    phonename = System.Text.RegularExpressions.Regex.Replace(phonename, @"[ ]", string.Empty);
                                }
                                ContactItem contact = new ContactItem();
                                contact.ContactName = fullname;
                                contact.ContactPhone = phonename;
                                ListContacts.Add(contact);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("GetAllContacts failed: " + ex.Message, LogerLevel.Error);
                }
                finally
                {
                    // The connection is closed even if reading fails partway. Items already added
                    // are still returned.
                    SQLiteHelper.CloseSQLite(conn);
                }
            }
            return ListContacts;
        }

        /// <summary>
        /// True when the photo database has any asset matching the scan's zpk, or matching both its
        /// file name and its directory. An existing "_get" copy is reused rather than made again.
        /// </summary>
        public static bool IsPhotoExsit(string dbpath, ScanPhoto photoinfo)
        {
            bool bret = false;
            try
            {
                if (!File.Exists(dbpath))
                {
                    return bret;
                }
                string filepathget = dbpath + "_get";
                if (!File.Exists(filepathget))
                {
                    if (!IOSUtils.TransFile(dbpath, filepathget, false))
                    {
                        return false;
                    }
                }
                string strsql = @"select count(*) from ZGENERICASSET where (ZADDITIONALATTRIBUTES = @zpk) or (ZFILENAME = @filename and ZDIRECTORY = @filepath)";
                SQLiteParameter[] parameters = new SQLiteParameter[]{
                    new SQLiteParameter("@zpk", photoinfo.zpk),
                    new SQLiteParameter("@filename", photoinfo.bstrName),
                    new SQLiteParameter("@filepath", photoinfo.bstrPath)
                };
                bret = SQLiteHelper.ExsitRecodeinTable(filepathget, strsql, parameters);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IsPhotoExsit failed: " + ex.Message, LogerLevel.Error);
            }
            return bret;
        }


        /// <summary>
        /// True only when a call row matches the number, the date value and the duration exactly.
        /// An existing "_get" copy is reused.
        /// </summary>
        public static bool IsCallHistoryExsit(string dbpath, ScanCallHistory callhistory)
        {
            bool bret = false;
            try
            {
                if (!File.Exists(dbpath))
                {
                    return bret;
                }
                string filepathget = dbpath + "_get";
                if (!File.Exists(filepathget))
                {
                    if (!IOSUtils.TransFile(dbpath, filepathget, false))
                    {
                        return false;
                    }
                }
                string strsql = @"select count(*) from call where address = @addr and date =  @date and duration = @duration";
                SQLiteParameter[] parameters = new SQLiteParameter[]{
                    new SQLiteParameter("@addr", callhistory.bstrPhoneNumber),
                    new SQLiteParameter("@date", callhistory.llDate),
                    new SQLiteParameter("@duration", callhistory.nDuration)
                };
                bret = SQLiteHelper.ExsitRecodeinTable(filepathget, strsql, parameters);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IsCallHistoryExsit failed: " + ex.Message, LogerLevel.Error);
            }
            return bret;
        }

        /// <summary>
        /// Searches the cached threads for an item with the same date, text and address that also
        /// has the same direction. Direction is compared as is_from_me 1 for a sent message and 0
        /// for a received one. A null list ends in the catch block and returns false.
        /// </summary>
        public static bool IsSmsExsit(List<SESmsThread> Smsthreadlist, SacnMessage msginfo)
        {
            bool bret = false;
            try
            {
                if (Smsthreadlist.Count <= 0)
                {
                    return false;
                }
                foreach (SESmsThread smsthread in Smsthreadlist)
                {
                    foreach (SESmsItem smsitem in smsthread.smsitems)
                    {
                        if (smsitem.llDate == msginfo.llDate &&
                            smsitem.text == msginfo.bstrSmsContect &&
                            smsitem.address.address == msginfo.bstrPhoneNum)
                        {
                            if (smsitem.is_from_me == (msginfo.bSend == true ? 1 : 0))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IsSmsExsit  failed: " + ex.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }


        public static bool IsSafariBookmarkExsit(string Backuppath, string url, string title)
        {
            bool bret = false;
            try
            {
                // The bookmarks database file name is fixed. A "_get" copy is made only if one
                // does not already exist.
                string Bookmarks = @"d1f062e2da26192a6625d968274bfda8d07821e4";
                string filepath = Path.Combine(Backuppath, Bookmarks);

                string filepathget = filepath + "_get";
                if (!File.Exists(filepathget))
                {
                    IOSUtils.TransFile(filepath, filepathget, false);
                }
                if (!File.Exists(filepath))
                {
                    return false;
                }
                string strsql = string.Empty;

                // When both the URL and the title are given, both must match. Otherwise either may
                // match. For example, with an empty URL and the title "News", a row matches on url
                // = '' or on title = 'News'.
                if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(title))
                {
                    strsql = @"select id from bookmarks where url = @url and title = @title";
                }
                else
                {
                    strsql = @"select id from bookmarks where url = @url or title = @title";
                }
                SQLiteParameter[] parameters = new SQLiteParameter[]{
                    new SQLiteParameter("@url",url),
                    new SQLiteParameter("@title", title)
                };
                bret = SQLiteHelper.ExsitRecodeinTable(filepathget, strsql, parameters);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IsSafariBookmarkExsit failed: " + ex.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// phonenums is a comma-separated list. Each entry is normalized like stored contact
        /// phones, and addresses containing "@" are kept as they are. The method returns true as
        /// soon as any contact's phone equals any resulting variant.
        /// </summary>
        public static bool IsContactExsit(List<ContactItem> Contactlist, string country, string phonenums)
        {
            bool bret = false;
            try
            {
                if (Contactlist == null)
                {
                    return bret;
                }
                if (Contactlist.Count <= 0)
                {
                    return bret;
                }
                List<string> SelectPhoneNumbers = new List<string>();

                string[] sep = { "," };
                string[] phonenumArray = phonenums.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                if (phonenumArray != null && phonenumArray.Length > 0)
                {
                    foreach (string phonenumstr in phonenumArray)
                    {
                        string phone = System.Text.RegularExpressions.Regex.Replace(phonenumstr, @"[\u00A0-]", string.Empty);
                        phone = System.Text.RegularExpressions.Regex.Replace(phone, @"[ ]", string.Empty);
                        if (!string.IsNullOrEmpty(phone))
                        {
                            if (!phone.Contains("@"))
                            {
                                SelectPhoneNumbers.AddRange(GetSelectPhonesAddress(country, phone));
                            }
                            else
                            {
                                SelectPhoneNumbers.Add(phone);
                            }
                        }
                    }
                }
                if (SelectPhoneNumbers.Count > 0)
                {
                    foreach (ContactItem phoneitem in Contactlist)
                    {
                        // Find returns null when nothing matches. Because of IsNullOrEmpty, a
                        // match on an empty variant is also treated as no match.
                        if (!string.IsNullOrEmpty(SelectPhoneNumbers.Find(a => { return a == phoneitem.ContactPhone; })))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IsContactExsit failed: " + ex.Message, LogerLevel.Error);
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Returns the name of the first contact whose phone equals a variant of phonenum. If none
        /// matches, or if an exception occurs (for example a null list), phonenum itself is
        /// returned. An empty phonenum is returned at once.
        /// </summary>
        public static string GetContactName(List<ContactItem> Contactlist, string country, string phonenum)
        {
            string contactName = string.Empty;
            if (phonenum.Length <= 0)
            {
                return phonenum;
            }

            try
            {
                List<string> SelectPhoneNumbers = new List<string>();
                if (!phonenum.Contains("@"))
                {
                    SelectPhoneNumbers = GetSelectPhonesAddress(country, phonenum);
                }
                else
                {
                    SelectPhoneNumbers.Add(phonenum);
                }
                foreach (ContactItem phoneitem in Contactlist)
                {
                    if (!string.IsNullOrEmpty(SelectPhoneNumbers.Find(a => { return a == phoneitem.ContactPhone; })))
                    {
                        contactName = phoneitem.ContactName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetContactName failed: " + ex.Message, LogerLevel.Error);
            }
            if (string.IsNullOrEmpty(contactName))
            {
                contactName = phonenum;
            }
            return contactName;
        }

        /// <summary>
        /// Returns variants to compare against stored phones: the number with the country prefix
        /// added or removed, the number as given, and, if it starts with '+', the number without
        /// the '+'. The phone must be non-empty, because phone[0] is read.
        /// </summary>
        private static List<string> GetSelectPhonesAddress(string country, string phone)
        {
            List<string> SelectAddress = new List<string>();
            string RemoveCountryPhone = string.Empty;
            string AddCountry = string.Empty;
            // Example with Country "FR": "+33612345678" is not all digits and starts with "+33",
            // so the list becomes "612345678", "+33612345678", "33612345678". The input
            // "612345678" is all digits, so "+33" is added in front instead.
            if (WipeScan.GetCutShortNumber(country, phone, out RemoveCountryPhone))
            {
                AddCountry = RemoveCountryPhone.ToLower();
            }
            else
            {
                AddCountry = WipeScan.GetAddShortPhoneNumber(country, phone).ToLower();
            }
            SelectAddress.Add(AddCountry);
            SelectAddress.Add(phone);
            if (phone[0] == '+')
            {
                phone = phone.Substring(1, phone.Length - 1);
                SelectAddress.Add(phone);
            }
            return SelectAddress;
        }

        /// <summary>
        /// An empty or null code falls back to the current machine region.
        /// </summary>
        private static string GetGroupContryName(string strcountry)
        {
            if (!string.IsNullOrEmpty(strcountry))
            {
                return strcountry;
            }
            strcountry = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
            return strcountry;
        }
        private static string GetCurrentShortNumber(string contry)
        {
            return GetContryShortNum(GetGroupContryName(contry).ToUpper());
        }

        /// <summary>
        /// Strips the calling-code prefix only from a number that is not all digits and starts with
        /// that prefix. If the region is not in the table, the prefix is empty, so every non-digit
        /// number counts as starting with it and is returned unchanged.
        /// </summary>
        private static bool GetCutShortNumber(string country, string phonenum, out string phone)
        {
            bool bret = true;
            phone = string.Empty;
            string shortnum = GetCurrentShortNumber(country);
            if (!IsNumeric(phonenum))
            {
                if (phonenum.StartsWith(shortnum))
                {
                    phone = phonenum.Substring(shortnum.Length);
                }
                else
                {
                    bret = false;
                }
            }
            else
            {
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// Prefixes the region's calling code only when the number is all digits. Any other string,
        /// including one that already has '+', is returned as it is.
        /// </summary>
        private static string GetAddShortPhoneNumber(string contry, string phonenum)
        {
            string phone = string.Empty;

            if (IsNumeric(phonenum))
            {
                phone = GetCurrentShortNumber(contry) + phonenum;
            }
            else
            {
                phone = phonenum;
            }
            return phone;
        }

        /// <summary>
        /// True only for a non-empty string of ASCII digits. Non-ASCII characters are encoded as
        /// '?', which fails the digit check.
        /// </summary>
        public static bool IsNumeric(string str)
        {
            if (str == null || str.Length == 0)    //验证这个参数是否为空
                return false;                           //是，就返回False
            ASCIIEncoding ascii = new ASCIIEncoding();//new ASCIIEncoding 的实例
            byte[] bytestr = ascii.GetBytes(str);         //把string类型的参数保存到数组里

            foreach (byte c in bytestr)                   //遍历这个数组里的内容
            {
                if (c < 48 || c > 57)                          //判断是否为数字
                {
                    return false;                              //不是，就返回False
                }
            }
            return true;                                        //是，就返回True
        }

        /// <summary>
        /// Finds the calling code by position in two parallel arrays, so they must stay the same
        /// length and in the same order. The match ignores case. Both US and CA give "+1", and an
        /// unknown code gives an empty string.
        /// </summary>
        private static string GetContryShortNum(string shortname)
        {
            string CountryShortNum = string.Empty;

            string[] country2shortName = { "US", "AU", "DE", "IT", "GB", "IN", "SA", "JP", "CA", "FR",
                                           "CH", "SG", "IL", "BR", "NL", "AT", "HK", "NO", "ES", "IE",
                                           "DK", "LB", "MY", "KW", "BE", "CN", "PT", "PL", "KR"
                                         };
            string[] countryShortNumber = { "+1", "+61", "+49", "+39", "+44", "+91", "+966", "+81", "+1", "+33",
                                          "+41", "+65", "+972", "+55", "+31", "+43", "+852", "+47", "+34", "+353",
                                          "+45", "+961", "+60", "+965", "+32", "+86", "+351", "+48", "+82"
                                          };
            int i = 0;
            for (i = 0; i < country2shortName.Length; i++)
            {
                if (shortname.Equals(country2shortName[i], StringComparison.OrdinalIgnoreCase))
                {
                    CountryShortNum = countryShortNumber[i];
                    break;
                }
            }
            return CountryShortNum;
        }
    }
}

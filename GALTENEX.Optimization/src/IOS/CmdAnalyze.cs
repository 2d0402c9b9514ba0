/*
 * Watches a command plist on a background thread. Every second it hashes the file with SHA-1, and
 * whenever the hash differs from the last one seen, it clears all selections and re-reads the
 * file. An OperationType of 2000 fills the public flag fields, the two category bit masks and the
 * per-item lists from the ClearType, EraserDataType and DeleteType entries. 2222 calls Cancel,
 * which fires the cancel callback once, ends polling and clears everything. 1000 and any other
 * value change nothing. Callers read the public fields, which the polling thread rewrites on each
 * detected change.
 */
using System;
using System.IO;
using GALTENEX.Common.Data;
using GALTENEX.Serialization;
using System.Collections.Generic;
using System.Threading;
using GALTENEX.Optimization.IOS.COM;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Holds the result of the latest parsed command. It is built with the plist path, started with
    /// StartCheck or read once with GetCheckCmd, and stopped with Cancel or Dispose.
    /// </summary>
    public class CmdAnalyze
    {
        /// <summary>
        /// Each isCheckAll flag is set by SetAllCheck when a ClearType entry names that whole
        /// category. Reset clears them all.
        /// </summary>
        public bool isCheckAllPhotos = false;
        public bool isCheckAllContacts = false;
        public bool isCheckAllCallLogs = false;
        public bool isCheckAllSms = false;
        public bool isCheckAllSafariHistory = false;
        public bool isCheckAllNotes = false;
        public bool isCheckAllMsgAttachs = false;
        public bool isCheckCalendar = false;
        /// <summary>
        /// Bit mask OR-ed together from the EraserDataType strings through GetSomeCategory. It
        /// stays None when no string matches a known category.
        /// </summary>
        public WipeSomeCategory CheckDeleteKinds = WipeSomeCategory.None;
        /// <summary>
        /// Bit mask built from the ClearType strings and from every DeleteType category whose array
        /// is non-empty.
        /// </summary>
        public ClearUpType CheckPrivacyKinds = ClearUpType.None;
        /// <summary>
        /// Keeps the do-while loop in CheckCmdPlist running. The constructor sets it to true and
        /// Cancel sets it to false.
        /// </summary>
        private bool bCheckCmd = false;
        /// <summary>
        /// Last SHA-1 string seen for the command file. It is null until the first successful hash,
        /// so the first readable file always counts as a change. Reset does not clear it, so an
        /// unchanged file is not parsed again after a cancel.
        /// </summary>
        private string cmdfilehash = null;
        /// <summary>
        /// Path that is both hashed and parsed on every pass.
        /// </summary>
        private string cmdplistpath;
        /// <summary>
        /// Items named in DeleteType. Each item is built with only its id, path or URL filled in.
        /// </summary>
        public List<ICallHistory> callhistoryList = new List<ICallHistory>();
        public List<IContact> contactlist = new List<IContact>();
        public List<INote> notelist = new List<INote>();
        public List<IPhoto> photolist = new List<IPhoto>();
        public List<IBrowserHistory> safarihistorylist = new List<IBrowserHistory>();
        public List<IAttachment> attachlist = new List<IAttachment>();
        public List<IThreadItem> smsthreadlist = new List<IThreadItem>();
        public List<ISmsItem> smsitemlist = new List<ISmsItem>();
        /// <summary>
        /// Raw ClearType strings, kept in file order, duplicates included.
        /// </summary>
        public List<string> clearlist = new List<string>();
        /// <summary>
        /// Raw EraserDataType strings, kept in file order.
        /// </summary>
        public List<string> eraserlist = new List<string>();
        /// <summary>
        /// Callback passed to StartCheck. Cancel invokes it at most once and then drops it.
        /// </summary>
        private GALTENEX.Optimization.IOS.COM.CancelCmd cancelEvent = null;
        /// <summary>
        /// Sets only the path and the run flag. Nothing is read until StartCheck or GetCheckCmd is
        /// called.
        /// </summary>
        public CmdAnalyze(string cmdpath)
        {
            this.cmdplistpath = cmdpath;
            this.bCheckCmd = true;
        }
        /// <summary>
        /// Starts a new thread that runs CheckCmdPlist until bCheckCmd becomes false. The callback
        /// is stored first so that a 2222 command seen on the first pass can already invoke it.
        /// </summary>
        public void StartCheck(GALTENEX.Optimization.IOS.COM.CancelCmd cmdcancel)
        {
            this.cancelEvent = cmdcancel;
            Thread thread = new Thread(new ThreadStart(CheckCmdPlist));
            thread.Start();
            
        }
        public void Dispose()
        {
            this.Cancel();
        }
        /// <summary>
        /// Can run on the polling thread, when a 2222 command is seen, or on a caller's thread. The
        /// loop notices the false flag only after its current one-second sleep.
        /// </summary>
        public void Cancel()
        {
            if (this.cancelEvent != null)
            {
                this.cancelEvent();
                this.cancelEvent = null;
            }
            this.bCheckCmd = false;
            this.Reset();
        }
        /// <summary>
        /// Returns the masks, flags and lists to their empty state so items from an earlier command
        /// never mix with a newer one.
        /// </summary>
        private void Reset()
        {
            this.CheckDeleteKinds = WipeSomeCategory.None;
            this.CheckPrivacyKinds = ClearUpType.None;
            isCheckAllPhotos = false;
            isCheckAllContacts = false;
            isCheckAllCallLogs = false;
            isCheckAllSms = false;
            isCheckAllSafariHistory = false;
            isCheckAllNotes = false;
            isCheckAllMsgAttachs = false;
            isCheckCalendar = false;
            safarihistorylist.Clear();
            notelist.Clear();
            callhistoryList.Clear();
            photolist.Clear();
            clearlist.Clear();
            eraserlist.Clear();
            smsitemlist.Clear();
            smsthreadlist.Clear();
            attachlist.Clear();
            contactlist.Clear();
        }
        /// <summary>
        /// Runs one synchronous pass on the caller's thread. bCheckCmd is false during the pass so
        /// the do-while exits after one iteration, and it is set back to true afterwards, even if a
        /// 2222 command called Cancel during that pass. The pass includes the one-second sleep, so
        /// this call blocks for at least a second.
        /// </summary>
        public void GetCheckCmd()
        {
            this.bCheckCmd = false;
            CheckCmdPlist();
            this.bCheckCmd = true;
        }
        /// <summary>
        /// The do-while makes at least one pass. If hashing fails, for example because the file is
        /// missing, the pass does nothing but sleep. Example: on pass one the stored hash is null,
        /// so the new hash is stored and the file is parsed; on pass two the hash is equal, so
        /// nothing is parsed.
        /// </summary>
        public void CheckCmdPlist()
        {
            bool changed = false;
            do
            {
                string strhash = string.Empty;
                changed = false;
                if (IOSUtils.GetFileSHA1(this.cmdplistpath, out strhash))
                {
                    if (string.IsNullOrEmpty(this.cmdfilehash))
                    {
                        this.cmdfilehash = strhash;
                        changed = true;
                    }
                    else
                    {
                        if (this.cmdfilehash.Equals(strhash))
                        {
                        }
                        else
                        {
                            changed = true;
                            this.cmdfilehash = strhash;
                        }
                    }
                    // Reset runs before parsing so that a command file rewritten with fewer items
                    // leaves no stale entries behind.
                    if (changed)
                    {
                        this.Reset();
                        GetCmdPlist();
                    }
                }
                // The one-second sleep also runs in the single pass made by GetCheckCmd.
                Thread.Sleep(1000);
            } while (bCheckCmd);
        }
        /// <summary>
        /// Does nothing when the file has disappeared between hashing and reading.
        /// </summary>
        private void GetCmdPlist()
        {
            if (File.Exists(this.cmdplistpath))
            {
                NSPropertyList plist = null;
                // FileShare.ReadWrite lets the file be opened while another process still holds it
                // open for writing.
                using (FileStream fsSource = new FileStream(this.cmdplistpath,
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    plist = PListHelper.LoadPropertyList(fsSource);
                    fsSource.Close();
                }
                if (plist != null)
                {
                    if (plist.ContentDict.ContainsKey("OperationType"))
                    {
                        // Only three codes are handled. 1000 is accepted but does nothing, 2000
                        // loads a wipe or privacy command, and 2222 cancels watching. Any other
                        // value is ignored.
                        switch (((int)plist.ContentDict["OperationType"]))
                        {
                            case 1000:
	                            break;
                            case 2000:
                                GetEraserPrivacyCmd(plist);
                                break;
                            case 2222:
                                this.Cancel();
                                break;
                        }
                    }
                } 
            }
        }
        /// <summary>
        /// ClearType entries select whole categories and set both the privacy bit and the
        /// isCheckAll flag. EraserDataType entries only add bits to the delete mask. DeleteType
        /// names individual items. Reset runs again here, so the result depends only on this plist.
        /// </summary>
        private void GetEraserPrivacyCmd(NSPropertyList plist)
        {
            if (plist != null)
            {
                this.Reset();
                if (plist.ContentDict.ContainsKey("ClearType"))
                {
                    foreach (string strtype in (plist.ContentDict["ClearType"] as NSArray))
                    {
                        this.SetCheckAllPrivacyKind(strtype);
                        this.clearlist.Add(strtype);
                    }
                }
                if (plist.ContentDict.ContainsKey("EraserDataType"))
                {
                    foreach (string strtype in (plist.ContentDict["EraserDataType"] as NSArray))
                    {
                        this.SetCheckDeleteKind(strtype);
                        this.eraserlist.Add(strtype);
                    }
                }
                if (plist.ContentDict.ContainsKey("DeleteType"))
                {
                    this.GetDeleteTypeDict(plist.ContentDict["DeleteType"] as NSDictionary);
                }
            }
        }
        /// <summary>
        /// Each category key is handled inside its own try block. A malformed array is logged and
        /// the remaining categories are still read. Items added before the failing element stay in
        /// the list, but that category's privacy bit is not set, because the count check comes
        /// after the loop.
        /// </summary>
        private void GetDeleteTypeDict(NSDictionary deleteDic)
        {
            if (deleteDic != null)
            {
                //Call History
                if (deleteDic.ContainsKey("callhistory"))
                {
                    NSArray callhistoryArray = deleteDic["callhistory"] as NSArray;
                    try
                    {
                        for (int i = 0; i < callhistoryArray.Count; i++)
                        {
                            // Each array element is unboxed directly to an int id. An element of
                            // any other type throws and ends this category.
                            int id = (int)(callhistoryArray[i]);
                            CallHistory callhistory = new CallHistory(id);
                            this.callhistoryList.Add(callhistory);
                        }
                        if (callhistoryArray.Count > 0)
                        {
                            this.SetCheckPrivacyKind("callhistory");
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("GetDeleteTypeDict failed, callhistory Delete node error " + ex, LogerLevel.Error);
                    }
                }
                //Contact
                if (deleteDic.ContainsKey("contact"))
                {
                    NSArray contactArray = deleteDic["contact"] as NSArray;
                    try
                    {
                        for (int i = 0; i < contactArray.Count; i++)
                        {
                            int id = (int)(contactArray[i]);
                            Contact contact = new Contact();
                            contact.Id = id;
                            this.contactlist.Add(contact);
                        }
                        if (contactArray.Count > 0)
                        {
                            this.SetCheckPrivacyKind("contact");
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("GetDeleteTypeDict failed, contact Delete node error " + ex, LogerLevel.Error);
                    }
                }
                //Note
                if (deleteDic.ContainsKey("note"))
                {
                    NSArray noteArray = deleteDic["note"] as NSArray;
                    try
                    {
                        for (int i = 0; i < noteArray.Count; i++)
                        {
                            int id = (int)(noteArray[i]);
                            NoteItem note = new NoteItem();
                            note.Id = id;
                            this.notelist.Add(note);
                        }
                        if (noteArray.Count > 0)
                        {
                            this.SetCheckPrivacyKind("note");
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("GetDeleteTypeDict failed, note Delete node error " + ex, LogerLevel.Error);
                    }
                }
                //photo
                if (deleteDic.ContainsKey("photo"))
                {
                    NSArray photoArray = deleteDic["photo"] as NSArray;
                    try
                    {
                        for (int i = 0; i < photoArray.Count; i++)
                        {
                            // With the "as" cast, a non-string element gives a photo with a null
                            // Path instead of throwing.
                            string relative = photoArray[i] as string;
                            Photo photo = new Photo();
                            photo.Path = relative;
                            this.photolist.Add(photo);
                        }
                        if (photoArray.Count > 0)
                        {
                            this.SetCheckPrivacyKind("photo");
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("GetDeleteTypeDict failed, photo Delete node error " + ex, LogerLevel.Error);
                    }
                }
                //safarihistory
                if (deleteDic.ContainsKey("safarihistory"))
                {
                    NSArray safarihistoryArray = deleteDic["safarihistory"] as NSArray;
                    try
                    {
                        for (int i = 0; i < safarihistoryArray.Count; i++)
                        {
                            string relative = safarihistoryArray[i] as string;
                            BrowserHistory safarihistory = new BrowserHistory();
                            safarihistory.Url = relative;
                            this.safarihistorylist.Add(safarihistory);
                        }
                        if (safarihistoryArray.Count > 0)
                        {
                            this.SetCheckPrivacyKind("safarihistory");
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("GetDeleteTypeDict failed, safarihistory Delete node error " + ex, LogerLevel.Error);
                    }
                }
                //sms
                if (deleteDic.ContainsKey("sms"))
                {
                    NSArray smsArray = deleteDic["sms"] as NSArray;
                    try
                    {
                        // Each entry is a dictionary. MessageId selects a single message, with
                        // ThreadId as an optional chat id. Without MessageId, ThreadId selects a
                        // whole thread. An entry with neither key is skipped but still counts
                        // toward smsArray.Count, so the sms bit is set anyway.
                        foreach (NSDictionary item in smsArray)
                        {
                            if (item.ContainsKey("MessageId"))
                            {
                                SESmsItem smsitem = new SESmsItem();
                                smsitem.msg_id = (int)item["MessageId"];
                                if (item.ContainsKey("ThreadId"))
                                {
                                    smsitem.chat_id = (int)item["ThreadId"];
                                }
                                IOSSmsItem iosSmsItem = new IOSSmsItem(smsitem);
                                this.smsitemlist.Add(iosSmsItem);
                            }
                            else if (item.ContainsKey("ThreadId"))
                            {
                                SESmsThread thread = new SESmsThread();
                                thread.chat_id = (int)item["ThreadId"];
                                ThreadItem threadItem = new ThreadItem(thread, false);
                                this.smsthreadlist.Add(threadItem);
                            }
                        }
                        if (smsArray.Count > 0)
                        {
                            this.SetCheckPrivacyKind("sms");
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("GetDeleteTypeDict failed, sms Delete node error " + ex, LogerLevel.Error);
                    }
                }
                //sms Attachment
                if (deleteDic.ContainsKey("smsattachment"))
                {
                    NSArray smsAttachmentArray = deleteDic["smsattachment"] as NSArray;
                    try
                    {
                        for (int i = 0; i < smsAttachmentArray.Count; i++)
                        {
                            string path = smsAttachmentArray[i] as string;
                            Attchment attch = new Attchment();
                            attch.attchmentPath = path;
                            IOSAttachment attachitem = new IOSAttachment(attch);
                            this.attachlist.Add(attachitem);
                        }
                        if (smsAttachmentArray.Count > 0)
                        {
                            this.SetCheckPrivacyKind("smsattachment");
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("GetDeleteTypeDict failed, smsattachment Delete node error " + ex, LogerLevel.Error);
                    }
                }
            }
        }
        private void GetEraserFullCmd(NSPropertyList plist)
        {
        }
        /// <summary>
        /// A string that maps to None leaves the mask unchanged. OR-ing in a bit that is already
        /// set has no further effect.
        /// </summary>
        private void SetCheckDeleteKind(string strtype)
        {
            WipeSomeCategory delkind = GetSomeCategory(strtype);
            if (delkind != WipeSomeCategory.None)
            {
                if ((this.CheckDeleteKinds & delkind) != delkind)
                {
                    this.CheckDeleteKinds |= delkind;
                }
            }
        }
        private void SetCheckPrivacyKind(string strtype)
        {
            ClearUpType kind = this.GetClartupType(strtype);
            if (kind != ClearUpType.None)
            {
                if ((this.CheckPrivacyKinds & kind) != kind)
                {
                    this.CheckPrivacyKinds |= kind;
                }
            }
        }
        /// <summary>
        /// ClearType entries mark a category both in the privacy mask and as an entire category
        /// through its isCheckAll flag.
        /// </summary>
        private void SetCheckAllPrivacyKind(string strtype)
        {
            this.SetCheckPrivacyKind(strtype);
            this.SetClearAllKind(strtype);
        }
        private void SetClearAllKind(string strtype)
        {
            this.SetAllCheck(strtype);
        }
        /// <summary>
        /// Matching is a case-insensitive substring test, and the first match returns. The order
        /// matters: "smsattachment" is tested before "sms", so "SmsAttachment" sets
        /// isCheckAllMsgAttachs and not isCheckAllSms. Strings matching nothing set no flag.
        /// </summary>
        private void SetAllCheck(string strtype)
        {
            if (strtype.ToLower().Contains("callhistory"))
            {
                this.isCheckAllCallLogs = true;
                return;
            }
            if (strtype.ToLower().Contains("smsattachment"))
            {
                this.isCheckAllMsgAttachs = true;
                return;
            }
            if(strtype.ToLower().Contains("contact"))
            {
                this.isCheckAllContacts =true;
                return;
            }
            if (strtype.ToLower().Contains("note"))
            {
                this.isCheckAllNotes = true;
                return;
            }
            if (strtype.ToLower().Contains("photo"))
            {
                this.isCheckAllPhotos = true;
                return;
            }
            if (strtype.ToLower().Contains("safarihistory"))
            {
                this.isCheckAllSafariHistory =true;
                return;
            }
            if (strtype.ToLower().Contains("sms"))
            {
                this.isCheckAllSms = true;
                return;
            }
            if (strtype.ToLower().Contains("calendar"))
            {
                this.isCheckCalendar = true;
                return;
            }
           
        }
        /// <summary>
        /// Uses the same test order as SetAllCheck so that a string's flag and its privacy bit
        /// agree. There is no bookmark case, so "bookmark" yields None here.
        /// </summary>
        private ClearUpType GetClartupType(string strtype)
        {
            ClearUpType kind = ClearUpType.None;
            if(strtype.ToLower().Contains("callhistory"))
            {
                kind = ClearUpType.CallHistory;
            }
            else  if(strtype.ToLower().Contains("smsattachment"))
            {
                kind = ClearUpType.SmsAttach;
            }
            else  if(strtype.ToLower().Contains("contact"))
            {
                kind = ClearUpType.Contact;
            }
            else if (strtype.ToLower().Contains("note"))
            {
                kind = ClearUpType.Note;
            }
            else if (strtype.ToLower().Contains("photo"))
            {
                kind = ClearUpType.Photo;
            }
            else if (strtype.ToLower().Contains("safarihistory"))
            {
                kind = ClearUpType.BrowserHistory;
            }
            else if (strtype.ToLower().Contains("sms"))
            {
                kind = ClearUpType.SMS;
            }
            else if (strtype.ToLower().Contains("calendar")) 
            {
                kind = ClearUpType.Calendar;
            }
            return kind;
        }
        /// <summary>
        /// Both "smsattachment" and "sms" map to Messages. "bookmark" is recognised only in this
        /// mapping and is tested last, so a string that also contains an earlier keyword never
        /// reaches it.
        /// </summary>
        private WipeSomeCategory GetSomeCategory(string strtype)
        {
            WipeSomeCategory delkind = WipeSomeCategory.None;
            if(strtype.ToLower().Contains("callhistory"))
            {
                delkind = WipeSomeCategory.CallHistory;
            }
            else  if(strtype.ToLower().Contains("smsattachment"))
            {
                delkind = WipeSomeCategory.Messages;
            }
            else  if(strtype.ToLower().Contains("contact"))
            {
                delkind = WipeSomeCategory.Contacts;
            }
            else  if(strtype.ToLower().Contains("note"))
            {
                delkind = WipeSomeCategory.Notes;
            }
            else  if(strtype.ToLower().Contains("photo"))
            {
                delkind = WipeSomeCategory.Photo;
            }
            else  if(strtype.ToLower().Contains("safarihistory"))
            {
                delkind = WipeSomeCategory.SafariHistory;
            }
            else  if (strtype.ToLower().Contains("sms"))
            {
                delkind = WipeSomeCategory.Messages;
            }
            else  if (strtype.ToLower().Contains("calendar"))
            {
                delkind = WipeSomeCategory.CalendarAndReminder;
            }
            else if (strtype.ToLower().Contains("bookmark"))
            {
                delkind = WipeSomeCategory.SafariBookmark;
            }
            return delkind;
        }
    }
}

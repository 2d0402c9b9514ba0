/*
 * Wraps SMS thread, message, address and attachment records (SESmsThread, SESmsItem, PhoneAddress,
 * Attchment) in adapter classes that expose them through the IThreadItem, ISmsItem, IPhoneAddress
 * and IAttachment interfaces. A ThreadItem converts its record's addresses and messages into
 * IOSPhoneAddress and IOSSmsItem lists once, when it is built. An IOSSmsItem builds its attachment
 * list again on every read. ThreadList holds thread items and looks one up by id. Apart from these
 * conversions, the properties read the wrapped record's fields directly.
 */
using System;
using System.Collections.Generic;

using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    #region thread & sms & PhoneAddress
  
    public class ThreadList : List<IThreadItem>, ISmsThreadList
    {
        #region public method

        /// <summary>
        /// Scans the list in order and returns the first item whose Id equals threadId, or null if
        /// none matches. The loop casts each element to ThreadItem, so the list must hold only
        /// ThreadItem instances; any other IThreadItem would throw an InvalidCastException here.
        /// </summary>
        public IThreadItem Find(int threadId)
        {
            foreach (ThreadItem item in this)
            {
                if (item.Id == threadId)
                    return item;
            }
            return null;
        }
        #endregion
    }

    public class ThreadItem : IThreadItem
    {
        #region private field
        private SESmsThread record;
        private List<IPhoneAddress> addresses;
        private List<ISmsItem> smsItems;
        /// <summary>
        /// Starts with only the constructor's record. RecordList hands out this same list object,
        /// so anything added through it stays with the thread.
        /// </summary>
        private List<SESmsThread> srcThreadList;
        /// <summary>
        /// Decides whether Id comes from group_id (true) or chat_id (false).
        /// </summary>
        private bool isExitThread;
        #endregion

        #region constructed
        public ThreadItem(SESmsThread record, bool isExitThread)
        {
            this.isExitThread = isExitThread;
            this.record = record;
            // Parse reads only record, so it must run after record is assigned.
            this.Parse();
            this.srcThreadList = new List<SESmsThread>();
            this.srcThreadList.Add(record);
        }
        #endregion

        #region private method 
        /// <summary>
        /// Any exception is logged and swallowed, which can leave the lists partly filled. For
        /// example, if record.addresses is null, addresses stays an empty list and smsItems is
        /// never created, so SmsItems then returns null.
        /// </summary>
        private void Parse()
        {
            try
            {
                //process address
                this.addresses = new List<IPhoneAddress>();
                // Each element is cast to PhoneAddress and copied into a new IOSPhoneAddress.
                foreach (PhoneAddress item in record.addresses)
                {
                    this.addresses.Add(new IOSPhoneAddress(item));
                }
                //process smsitem
                this.smsItems = new List<ISmsItem>();
                foreach (SESmsItem item in record.smsitems)
                {
                    this.smsItems.Add(new IOSSmsItem(item));
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "Parse ThreadItem");
            }
        }
        #endregion
        
        #region IThreadItem Members
        
        /// <summary>
        /// This is the value ThreadList.Find compares against. For example, with isExitThread true,
        /// group_id 7 and chat_id 3, Find(7) matches and Find(3) does not.
        /// </summary>
        public int Id
        {
            get
            {
                if (this.isExitThread)
                {
                    return this.record.group_id;
                }
                else
                {
                    return this.record.chat_id;
                }
            }
        }

        public DateTime LastSmsTime
        {
            get
            {
                return record.modifytime;
            }
        }
        public string Threadname
        {
            get
            {
                return record.threadname;
            }
        }
        public MessageType Type
        {
            get
            {
                return record.service;
            }
        }
        /// <summary>
        /// Returns the internal list itself, so changes a caller makes to it change this thread's
        /// addresses.
        /// </summary>
        public List<IPhoneAddress> Addresses
        {
            get
            {
                return addresses;
            }
        }
        public List<ISmsItem> SmsItems
        {
            get
            {
                return smsItems;
            }
        }

        internal List<SESmsThread> RecordList
        {
            get
            {
                return this.srcThreadList;
            }
        }
        #endregion
    }

    public class IOSSmsItem : ISmsItem
    {
        #region field
        public SESmsItem record;
        #endregion

        #region constructed
        public IOSSmsItem(SESmsItem record)
        {
            this.record = record;
        }
        #endregion
        
        #region ISmsItem Members
        public int ThreadId
        {
            get
            {
                return record.chat_id;
            }
        }
        public int Id
        {
            get
            {
                return record.msg_id;
            }
        }
        public int HandleId
        {
            get
            {
                return record.handle_id;
            }
        }
        /// <summary>
        /// Builds a new IOSPhoneAddress from record.address on every read, so two reads give two
        /// distinct objects with equal values.
        /// </summary>
        public IPhoneAddress IAddress
        {
            get
            {
                return new IOSPhoneAddress(record.address);
            }
        }
        public string Subject
        {
            get
            {
                return record.subject;
            }
        }
        public string Text
        {
            get
            {
                return record.text;
            }
        }
        public DateTime Createtime
        {
            get
            {
                return record.createtime;
            }
        }
        /// <summary>
        /// Only is_from_me equal to 1 counts as sent by me; 0 or any other value gives false.
        /// </summary>
        public bool SendedByMe
        {
            get
            {
                if (record.is_from_me == 1)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// An error value of 0 means success; any nonzero value, negative or positive, counts as
        /// failure.
        /// </summary>
        public bool SendSuccess
        {
            get
            {
                if (record.error == 0)
                    return true;
                else
                    return false;
            }
        }
        public MessageType Type
        {
            get
            {
                return record.service;
            }
        }
        /// <summary>
        /// Comes only from the has_attachments flag and is not checked against the Attchments list.
        /// </summary>
        public bool HasAttachments
        {
            get 
            {
                if (record.has_attachments == 1)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Builds a new list on every read. If converting throws, for example because attchments is
        /// null, the exception is swallowed and the attachments converted so far are returned,
        /// possibly none.
        /// </summary>
        public List<IAttachment> Attchments
        {
            get 
            {
                List<IAttachment> attchments = new List<IAttachment>();
                try
                {
                    foreach (Attchment item in this.record.attchments)
                    {
                        attchments.Add(new IOSAttachment(item));
                    }
                }
                catch
                {
                }
                return attchments;
            }
        }

        internal SESmsItem Record
        {
            get { return record; }
        }
        #endregion

    }

    /// <summary>
    /// Holds copies of the address and name strings, which no member changes after construction.
    /// </summary>
    public class IOSPhoneAddress : IPhoneAddress
    {
        #region constructed
        public IOSPhoneAddress(String address, String name)
        {
            this.address = address;
            this.name = name;
        }
        public IOSPhoneAddress(PhoneAddress record)
            : this(record.address, record.contactName)
        {
        }
        #endregion

        #region IPhoneAddress Members
        private String address;
        private String name;
        public string Address
        {
            get { return address; }
        }
        public string Name
        {
            get { return name; }
        }
        #endregion
        
        #region overrode
        /// <summary>
        /// Builds a new PhoneAddress from the stored strings on every read, so edits to the
        /// returned object do not reach this wrapper.
        /// </summary>
        public PhoneAddress Record
        {
            get { return new PhoneAddress() { address = this.address, contactName = this.name }; }
        }
        #endregion
    }
    
    /// <summary>
    /// Read-only adapter: each property returns one field of the wrapped Attchment.
    /// </summary>
    public class IOSAttachment : IAttachment
    {
        #region private field
        private Attchment record;
        #endregion

        #region constructed

        public IOSAttachment(Attchment record)
        {
            this.record = record;
        }
        #endregion

        #region IAttachment Members

        public int Id
        {
            get
            {
                return record.attchment_id;
            }
        }

        public int SmsId
        {
            get
            {
                return record.msg_id;
            }
        }

        public DateTime CreateTime
        {
            get
            {
                return record.createtime;
            }
        }

        public string Path
        {
            get
            {
                return record.attchmentPath;
            }
        }

        public string NameInDev
        {
            get
            {
                return record.attchmentName;
            }
        }

        public string BackupName
        {
            get
            {
                return record.attchmentsBackupName;
            }
        }

        public long Size
        {
            get
            {
                return record.attchmentSize;
            }
        }
        #endregion


        /// <summary>
        /// Returns the wrapped Attchment object itself, unlike IOSPhoneAddress.Record, which builds
        /// a new object.
        /// </summary>
        internal Attchment Record
        {
            get
            {
                return record;
            }
        }
    }
    #endregion
}

/*
 * Runs two background write operations on a device's contact database: deleting a chosen set of
 * contacts, and clearing every contact and group. Each task builds its own ContactDB and keeps one
 * order of calls: BeginWrite, OpenDB, read the current sequence number, delete inside a
 * BeforeDeliCloudRecord/EndDeliCloudRecord pair, then DisconnectDB and EndWrite. EndWrite is told
 * whether the result was Success. Failures and caught exceptions set the result to Failed instead
 * of escaping.
 */
using System;
using System.Collections.Generic;

using GALTENEX.Optimization.Tasks;
using System.Collections;
using WUL.Localization;

namespace GALTENEX.Optimization.IOS
{
    class DeleteContactsTask : SEAsyncExecuteTask
    {
        ContactDB contactDB;
        ICollection list;
        /// <summary>
        /// Set by Cancel and read before each contact, so a cancel takes effect between deletions.
        /// </summary>
        bool isCancel;
        public DeleteContactsTask(IOSClearUpManager manager, SafeIOSDevice device, ICollection contacts, SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            contactDB = new ContactDB(manager, device.BaseDevice);

            list = contacts;
        }

        protected override void OnExecute()
        {
            // A null or empty selection and a refused write lock both fail at once. The lock check
            // comes last, so BeginWrite is only tried when there is something to delete. EndWrite
            // is not called on this path.
            if (list == null || list.Count == 0 || !contactDB.BeginWrite())
            {
                syncResult = SESyncResult.Failed;
                errorText = "no check contact";
                FireComplete();
                return;
            }

            syncResult = SESyncResult.Success;
            SEStepsNewProgress proStep = new SEStepsNewProgress(this, list.Count * 2 + 1);
            int operateSeq = 0;
            bool allowDeliImm = false;

            try
            {
                contactDB.OpenDB();
                // operateSeq starts at the current sequence and rises by one for each contact with
                // a nonzero AccountId. Example: sequence 10, with only the second and third of
                // three contacts having accounts, gives Delete calls with 10, 11 and 12. It also
                // gives BeforeDeliCloudRecord(second's account, 10) once, and
                // EndDeliCloudRecord(12).
                operateSeq = contactDB.GetCurSeqNum();
                foreach (IContact contact in list)
                {
                    if (isCancel)
                    {
                        syncResult = SESyncResult.Cancelled;
                        break;
                    }
                    // Contacts lacking ExIdentify or an account id, such as those from
                    // ContactList.Add, are filled from the database first, so the account test
                    // below sees stored values.
                    if (string.IsNullOrEmpty(contact.ExIdentify) || contact.AccountId == 0)
                    {
                        this.contactDB.FillContactInfoById(contact);
                    }
                    if (contact.AccountId != 0)
                    {
                        if (allowDeliImm == false)
                        {
                            allowDeliImm = true;
                            this.contactDB.BeforeDeliCloudRecord(contact.AccountId, operateSeq);
                        }
                        operateSeq++;
                    }
                    // One failed delete stops the loop; earlier deletions stay, and EndWrite then
                    // gets false.
                    if (!contactDB.Delete(contact, operateSeq))
                    {
                        syncResult = SESyncResult.Failed;
                        break;
                    }

                    proStep.FireComplete();
                }
                if (allowDeliImm)
                {
                    this.contactDB.EndDeliCloudRecord(operateSeq);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "DeleteContactsTask");
                this.syncResult = SESyncResult.Failed;
            }
            
            // Reached after success, cancel, failure or a caught exception, so the connection
            // closes and the write lock is released on each of these paths.
            this.contactDB.DisconnectDB();
            this.contactDB.EndWrite(this.syncResult == SESyncResult.Success);

            proStep.FinalComplete();
        }

        public override void Cancel()
        {
            isCancel = true;
            base.Cancel();
        }
    }

    class ClearContactsTask : SEAsyncExecuteTask
    {
        ContactDB contactDB;
        public ClearContactsTask(IOSClearUpManager manager, SafeIOSDevice device, SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            contactDB = new ContactDB(manager, device.BaseDevice);
        }

        protected override void OnExecute()
        {
            if (!contactDB.BeginWrite())
            {
                syncResult = SESyncResult.Failed;
                FireComplete();
                return;
            }

            try
            {
                contactDB.OpenDB();
                int seq = this.contactDB.GetCurSeqNum();
                int storeId = this.contactDB.GetStoreId();
                // Both lists are read before Clear so CleariCloud, which runs only if Clear
                // succeeds, still receives the records that existed.
                List<Contact> list = this.contactDB.GetContacts(SelectDataKind.All);
                List<ContactGroup> groups = this.contactDB.SelectGroups(SelectDataKind.All);
                
                OnProgress(40);

                this.contactDB.BeforeDeliCloudRecord(storeId, seq);
                if (!contactDB.Clear() || !contactDB.CleariCloud(groups, list, seq))
                {
                    this.syncResult = SESyncResult.Failed;
                }
                else
                {
                    this.syncResult = SESyncResult.Success;
                }
                // The end record is written only for a positive store id, with the sequence
                // advanced by one per contact and group: sequence 5 with 3 contacts and 2 groups
                // ends at 10.
                if (storeId > 0)
                {
                    seq += list.Count + groups.Count;
                    this.contactDB.EndDeliCloudRecord(seq);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "DeleteContactsTask");
                this.syncResult = SESyncResult.Failed;
            }

            this.contactDB.DisconnectDB();
            this.contactDB.EndWrite(this.syncResult == SESyncResult.Success);

            FireComplete();
        }
    }
}

/*
 * Models one contact group: its id, name, note and account fields, the ids of its member contacts,
 * and the ContactGroupList it belongs to when one is given. Both constructors start with an empty
 * member list, so MemberCount reports 0 until ids are added.
 */
using System;
using System.Collections.Generic;

namespace GALTENEX.Optimization.IOS
{
    public class ContactGroup : IContactGroup, IIntIdKeyDataItem, IAccount
    {
        #region members
        private int accountId;
        private List<int> contacts;
        private int id;
        private String name;
        private AccountKind accountKind;
        private String accountName;
        private String note;
        private ContactGroupList owner;
        private string exIdentify;
        /// <summary>
        /// Backs the guid property and is stored apart from exIdentify.
        /// </summary>
        string gid;
        #endregion

        #region IContactRecord
        /// <summary>
        /// Leaves name null until Name is set.
        /// </summary>
        internal ContactGroup(ContactGroupList owner)
        {
            contacts = new List<int>();
            this.owner = owner;
        }
        /// <summary>
        /// Leaves owner null, so Owner returns null for groups created by name.
        /// </summary>
        internal ContactGroup(String name)
        {
            contacts = new List<int>();
            this.name = name;
        }
        #endregion

        #region IContactGroup Members

        /// <summary>
        /// A plain field that starts at 0; unlike Contact, the group draws no random id.
        /// </summary>
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public String Note
        {
            get
            {
                return note;
            }
            set
            {
                note = value;
            }
        }
        /// <summary>
        /// Counts member ids, including any duplicates.
        /// </summary>
        public int MemberCount
        {
            get
            {
                return contacts.Count;
            }
        }

        #endregion

        #region IAccount Members

        public int AccountId
        {
            get
            {
                return accountId;
            }
            set
            {
                accountId = value;
            }
        }
        public String AccountName
        {
            get
            {
                return accountName;
            }
            set
            {
                accountName = value;
            }
        }
        public string ExIdentify
        {
            get
            {
                return exIdentify;
            }
            set
            {
                exIdentify = value;
            }
        }
        public string guid
        {
            get
            {
                return gid;
            }
            set
            {
                gid = value;
            }
        }

        public AccountKind AccountKind
        {
            get
            {
                return accountKind;
            }
            set
            {
                accountKind = value;
            }
        }
        public ContactGroupList Owner { get { return owner; } }
        #endregion
    }
}

/*
 * Holds an in-memory set of contacts, contact groups and contact accounts for a device manager.
 * Each collection is a List subclass that also implements its matching interface. Lookups are
 * linear scans that return the first match, or null when nothing matches. The explicit interface
 * Find methods forward to the public typed overloads. The named Add overloads call the plain Add
 * first and then set the names; contacts made this way get a generated id and the local account
 * with id 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// 联系人列表。
    /// </summary>
    public class ContactList : List<IContact>, IContactList
    {
        /// <summary>
        /// Manager passed to every Contact this list creates; set once by the internal constructor.
        /// </summary>
        IOSClearUpManager owner;
        internal ContactList(IOSClearUpManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// 根据电话号码查找联系人。
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public IContact FindByNumber(string number)
        {
            // The loop casts each element to Contact, so an IContact of another type in the list
            // throws InvalidCastException. The first contact with any matching phone number wins,
            // and an empty list gives null.
            foreach (Contact contact in this)
            {
                foreach (IContactNormalProperty num in contact.PhoneNumbers)
                {
                    if (ZALRELIN.Common.PhoneNumberUtils.compare(num.Value, number, false))
                    {
                        return contact;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 根据电话号码或email查找联系人。
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public IContact FindByNumberOrEmail(string number)
        {
            foreach (Contact contact in this)
            {
                // The email test depends only on the input, so every contact is checked the same
                // way. An address is matched against Emails ignoring case under the invariant
                // culture; anything else is matched against PhoneNumbers with the same comparison
                // FindByNumber uses.
                if (IOSUtils.IsEmail(number))
                {
                    foreach (IContactNormalProperty email in contact.Emails)
                    {
                        if (string.Equals(email.Value, number, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return contact;
                        }
                    }
                }
                else
                {
                    foreach (IContactNormalProperty num in contact.PhoneNumbers)
                    {
                        if (ZALRELIN.Common.PhoneNumberUtils.compare(num.Value, number, false))
                        {
                            return contact;
                        }
                    }
                }
            }

            return null;
        }

        IContact IContactList.Find(int id)
        {
            return Find(id);
        }
        
        /// <summary>
        /// 根据Id查找联系人。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Contact Find(int id)
        {
            foreach (Contact contact in this)
            {
                if (contact.Id == id)
                {
                    return contact;
                }
            }

            return null;
        }

        /// <summary>
        /// Shared by every ContactList in the process; holds the last id handed out and seeds the
        /// next one.
        /// </summary>
        static int randomId = 0;

        /// <summary>
        /// 添加一个联系人。
        /// </summary>
        /// <returns></returns>
        public IContact Add()
        {
            Contact contact = new Contact(this.owner);

            // Each call seeds a fresh Random with the previous id and keeps its first Next()
            // value. The ids therefore follow a fixed sequence that restarts from seed 0 in every
            // process and depends only on how many contacts were added before.
            Random random = new Random(randomId);
            randomId = random.Next();

            contact.Id = randomId;
            // New contacts belong to the local account with AccountId 0. DeleteContactsTask treats
            // AccountId 0 as a reason to reload the contact's details from the device database
            // before deleting it.
            contact.AccountName = "Local";
            contact.AccountId = 0;
            contact.AccountKind = AccountKind.Local;
            Add(contact);

            return contact;
        }
        
        /// <summary>
        /// 添加一个联系人。
        /// </summary>
        /// <param name="givenName">名。</param>
        /// <param name="middleName">姓的部分。</param>
        /// <param name="familyName">姓。</param>
        /// <returns></returns>
        public IContact Add(string givenName, string middleName, string familyName)
        {
            // Id and account come from Add(); only the three name parts are set here, stored as
            // given.
            IContact contact = Add();
            contact.GivenName = givenName;
            contact.MiddleName = middleName;
            contact.FamilyName = familyName;
            return contact;
        }
    }

    /// <summary>
    /// 联系人组列表。
    /// </summary>
    public class ContactGroupList : List<IContactGroup>, IContactGroupList
    {
        IOSClearUpManager owner;

        internal ContactGroupList(IOSClearUpManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// 添加一个联系人组。
        /// </summary>
        /// <returns></returns>
        public IContactGroup Add()
        {
            // The group receives this list rather than the manager; the Manager property gives
            // access to the owner through the list.
            ContactGroup group = new ContactGroup(this);
            Add(group);

            return group;
        }

        /// <summary>
        /// 添加一个联系人组。
        /// </summary>
        /// <param name="name">名称。</param>
        /// <returns></returns>
        public IContactGroup Add(string name)
        {
            IContactGroup group = Add();
            group.Name = name;
            return group;
        }
        
        IContactGroup IContactGroupList.Find(string name)
        {
            return Find(name);
        }
        
        /// <summary>
        /// 根据名字查找一个联系人组。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ContactGroup Find(string name)
        {
            foreach (ContactGroup contact in this)
            {
                // Compare with ignoreCase true uses the current culture; the first group whose
                // name matches is returned.
                if (string.Compare(contact.Name, name, true) == 0)
                {
                    return contact;
                }
            }

            return null;
        }

        IContactGroup IContactGroupList.Find(int id)
        {
            return Find(id);
        }

        /// <summary>
        /// 根据Id查找一个联系人组。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ContactGroup Find(int id)
        {
            foreach (ContactGroup contact in this)
            {
                if (contact.Id == id)
                {
                    return contact;
                }
            }

            return null;
        }

        /// <summary>
        /// 所在的设备管理器。
        /// </summary>
        public IOSClearUpManager Manager
        {
            get { return owner; }
        }
    }

    /// <summary>
    /// 联系人账户列表。
    /// </summary>
    public class ContactAccountList : List<IContactAccount>, IContactAccountList
    {
        internal ContactAccountList()
        {
        }

        /// <summary>
        /// 添加一个账户。
        /// </summary>
        /// <param name="name"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        public IContactAccount Add(string name, AccountKind kind)
        {
            ContactAccount account = new ContactAccount(name, kind);
            Add(account);
            return account;
        }

        /// <summary>
        /// 找账户。
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        public IContactAccount Find(string accountName, AccountKind kind)
        {
            foreach (IContactAccount account in this)
            {
                // An account matches only when both the name (ignoring case, current culture) and
                // the kind agree, so one name under two kinds counts as two accounts.
                if (string.Compare(account.Name, accountName, true) == 0
                    && account.Kind == kind)
                {
                    return account;
                }
            }

            return null;
        }
    }
}

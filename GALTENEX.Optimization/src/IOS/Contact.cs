/*
 * Models one address-book contact in memory as a ContactRecord of single-valued fields plus one
 * typed list for each multi-valued field, such as emails, phone numbers, addresses and dates. The
 * Contact constructor builds every list and a fresh record. The public properties either read and
 * write that record or return the list instances themselves, so callers fill a contact by mutating
 * those lists rather than replacing them. The nested PropertyList hierarchy adds lookup by Id,
 * creation and lookup by label name, and name-plus-value creation on top of a plain List; each
 * concrete list fixes its element class and interface. ContactRecord, AddressRecord and
 * OrganizationRecord draw their first ids from one static Random, while the other property classes
 * start with id 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;

namespace GALTENEX.Optimization.IOS
{
    public class Contact : IContact, IIntIdKeyDataItem, IAccount
    {
        #region Internal Classes
        /// <summary>
        /// Holds the single-valued data behind Id, AccountName, NameId, the name parts, picture,
        /// ring tone, times and flags; each Contact property reads or writes one field here.
        /// </summary>
        internal class ContactRecord
        {
            public int id;
            public ContactName name;
            public String formalName;
            public Byte[] pictureData;
            public String prefix;
            public String suffix;
            public Boolean hasBirthday;
            public String givenPronunciation;
            public String familyPronunciation;
            public String accountname;
            public String picture;
            public DateTime createTime;
            public DateTime modifyTime;    
            public int nameid;
            public String ringTone;
            public string middlePronunciation;
            public bool favorited;
            public string exIdentify;
            public string guid;
            public ContactRecord()
            {
                // The id comes from the shared generator, so it is nonnegative and below
                // int.MaxValue. Two records can draw the same value and nothing here checks for
                // that; Contact.Id can overwrite it afterwards.
                id = random.Next();
            }
         }
        #endregion

        #region members
        /// <summary>
        /// One generator shared by ContactRecord, AddressRecord and OrganizationRecord, so new
        /// records of all three kinds advance the same sequence.
        /// </summary>
        private static readonly Random random = new Random();
        /// <summary>
        /// The manager passed to the internal constructor; the public constructor leaves it null,
        /// and Manager returns it as is.
        /// </summary>
        private IOSClearUpManager owner;
        private ContactGroupPropertyList groups;
        private ContactNormalPropertyList emails;
        private ContactNormalPropertyList numbers;
        private ContactIMPropertyList ims;
        private ContactNormalPropertyList sip;
        private ContactAddressPropertyList addresses;
        private ContactOrganizationPropertyList organizations;
        private ContactDatePropertyList dates;
        private ContactNormalPropertyList websites;
        private ContactStringPropertyList nicknames;
        private ContactStringPropertyList notes;
        /// <summary>
        /// Kept on the contact itself rather than in Record, unlike AccountName, so replacing
        /// Record leaves it unchanged.
        /// </summary>
        private int accountId;
        /// <summary>
        /// Holds the enum's zero value until AccountKind is assigned.
        /// </summary>
        private AccountKind accountType;
        private ContactNormalPropertyList relatedContacts;
        private ContactIMPropertyList socialMedias;

        /// <summary>
        /// Assigned once by the constructor; because it is internal, code in the same assembly can
        /// read it or replace it directly, which changes every record-backed property at once.
        /// </summary>
        internal ContactRecord Record;
        #endregion
        #region Property Container
        /// <summary>
        /// T is the concrete class that Add() instantiates and TI is the interface the list stores
        /// and exposes. Add(TI) accepts any TI implementation, but Find and FindByName cast each
        /// element back to T, so they assume every element is a T; any other TI class throws
        /// InvalidCastException in their loops.
        /// </summary>
        public class PropertyList<T, TI> : IContactPropertyList<TI>
                                where T : class, TI, new()
                                where TI :class, IContactProperty
        {
           #region Constructors
            public PropertyList()
            {
                items = new List<TI>();
            }
            /// <summary>
            /// Appends the elements through Add(TI) in enumeration order; a null collection throws
            /// when the foreach starts.
            /// </summary>
            public PropertyList(IEnumerable<TI> collection):this()
            {
                foreach (TI c in collection)
                {
                    this.Add(c);
                }
            }
            public PropertyList(Contact owner)
                : this()
            {
                this.owner = owner;
            }

            /// <summary>
            /// Unlike the collection-only constructor, this one appends straight to the inner list
            /// and also records the owning contact.
            /// </summary>
            public PropertyList(Contact owner, IEnumerable<TI> collection)
                : this()
            {
                this.owner = owner;
                foreach (TI i in collection)
                {
                    this.items.Add(i);

                }
            }
            #endregion
            /// <summary>
            /// Among the lists here, only ContactGroupPropertyList supplies an owner, through the
            /// owner constructors, and copies it onto its items.
            /// </summary>
            protected Contact owner;

            private List<TI> items;

            #region IContactPropertyList Members

            /// <summary>
            /// Creates a default T, appends it at the end and returns it so the caller can fill in
            /// its fields. The new element's Id is whatever T's constructor gives it: 0 for
            /// ContactNormalProperty, a random value for AddressProperty. The inner call binds to
            /// Add(TI) at compile time, not to a subclass overload.
            /// </summary>
            public virtual T Add()
            {
                T item = new T();
                this.Add(item);
                return item;
            }

            /// <summary>
            /// The explicit interface members forward to the typed methods, so interface callers
            /// get the same T instance typed as TI.
            /// </summary>
            TI IContactPropertyList<TI>.Add()
            {
                return this.Add();
            }
            TI IContactPropertyList<TI>.Find(int id)
            {
                return this.Find(id);
            }

            /// <summary>
            /// Find record by id
            /// </summary>
            /// <param name="id">Record id</param>
            /// <returns>record or null if not found</returns>
            public T Find(int id)
            {
                // Linear scan in list order that returns the first match, so the earliest of
                // several equal ids wins. For example, two freshly added ContactNormalProperty
                // items both have Id 0, and Find(0) returns the first one. Returns null when
                // nothing matches or the list is empty.
                foreach (T item in this)
                {
                    if (item.Id == id) return item;
                }
                return null;
            }
            #endregion

            #region IList<TI> Members

            public int IndexOf(TI item)
            {
                return items.IndexOf(item);
            }

            public void Insert(int index, TI item)
            {
                items.Insert(index, item);
            }

            public void RemoveAt(int index)
            {
                items.RemoveAt(index);
            }

            /// <summary>
            /// The index must be in 0..Count-1, otherwise List throws ArgumentOutOfRangeException;
            /// the setter replaces the element without checks.
            /// </summary>
            public TI this[int index]
            {
                get
                {
                    return items[index];
                }
                set
                {
                    items[index] = value;
                }
            }

            #endregion

            #region ICollection<TI> Members

            public void Add(TI item)
            {
                items.Add(item);
            }

            public void Clear()
            {
                items.Clear();
            }

            public bool Contains(TI item)
            {
                return items.Contains(item);
            }

            public void CopyTo(TI[] array, int arrayIndex)
            {
                items.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return items.Count; }
            }

            public bool IsReadOnly
            {
                // A List always reports false here, so the list is writable even though Contact
                // gives it no setter.
                get { return ((IList)items).IsReadOnly; }
            }

            public bool Remove(TI item)
            {
                return items.Remove(item);
            }

            #endregion

            #region IEnumerable<TI> Members

            /// <summary>
            /// Returns the inner list's enumerator, so adding or removing elements during a foreach
            /// makes it throw InvalidOperationException.
            /// </summary>
            public IEnumerator<TI> GetEnumerator()
            {
                return ((IEnumerable<TI>)items).GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {

                return ((IEnumerable)items).GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// Adds a label name on top of PropertyList. Integer labels are stored as their decimal
        /// text, so Add(5) and Add("5") give the same Name "5".
        /// </summary>
        public class NamedPropertyList<T, TI> : PropertyList<T, TI>, INamedPropertyList<TI>
        where T : class, TI, new()
        where TI :class, INamedProperty
        {
            #region Constructors
            public NamedPropertyList() : base() { }
            public NamedPropertyList(IEnumerable<TI> collection) : base(collection) { }
            #endregion

            public TI Add(int labelId)
            {
                return Add(labelId.ToString());
                
            }

            /// <summary>
            /// The element comes from PropertyList.Add(), so it is already in the list before Name
            /// is set.
            /// </summary>
            public TI Add(string name)
            {
                TI item = base.Add();
                item.Name = name;
                return item;
            }

            public TI FindByName(string name)
            {
                // Returns the first element whose Name equals name, or null if none does; it casts
                // each element to T, like Find.
                foreach (T item in this)
                {
                    if (item.Name == name) return item;
                }
                return null;
            }

            TI INamedPropertyList<TI>.Add(string name)
            {
                return this.Add(name);
            }

            TI INamedPropertyList<TI>.Add(int labelId)
            {
                return this.Add(labelId);
            }
        }

        /// <summary>
        /// Adds a text Value next to the label name; used for lists whose entries carry one string,
        /// such as emails, numbers and IM handles.
        /// </summary>
        public class NormalPropertyList<T, TI> : NamedPropertyList<T, TI>
            where T : class, TI, new()
            where TI : class,IContactNormalProperty
        {
            #region Constructors
            public NormalPropertyList() : base() { }
            public NormalPropertyList(IEnumerable<TI> collection) : base(collection) { }
            #endregion

            public TI Add(string name, String value)
            {

                // Goes through the name overload, so the item is appended before its Value is set.
                // For example, Add(2, "x") yields Name "2" and Value "x".
                TI item = this.Add(name);
                item.Value = value;
                return item;
            }

            public TI Add(int labelId, String value)
            {
                return Add(labelId.ToString(), value);
            }
            
        }

        /// <summary>
        /// Group memberships of the contact. Unlike the other lists it keeps the owning Contact and
        /// copies it onto items that pass through its own Add overloads.
        /// </summary>
        public class ContactGroupPropertyList : PropertyList<ContactGroupProperty, IContactGroupProperty>, IContactGroupPropertyList
        {
            #region Constructors
            public ContactGroupPropertyList(Contact owner)
                : base(owner)
            {
                
            }
            /// <summary>
            /// Items taken from collection are stored as given; their owner field is not set here.
            /// </summary>
            public ContactGroupPropertyList(Contact owner, IEnumerable<IContactGroupProperty> collection)
                : base(owner,collection)
            {
                this.owner = owner as Contact;
            }
             
            #endregion
            /// <summary>
            /// Only a caller holding a ContactGroupProperty reaches this overload. A call typed as
            /// IContactGroupProperty binds to PropertyList.Add(TI) and leaves owner unset.
            /// </summary>
            public void Add(ContactGroupProperty item)
            {
                item.owner = this.owner;
                base.Add(item);
            }

            public IContactGroupProperty Add(int groupid)
            {
                // base.Add() appends a default ContactGroupProperty whose owner is still null;
                // GroupId and owner are filled in after it is already in the list.
                ContactGroupProperty item = base.Add();
                item.GroupId = groupid;
                item.owner = this.owner;
                return item;
            }

            /// <summary>
            /// Matches on GroupId, which shares its field with Id, so this gives the same answer as
            /// Find(groupid) != null.
            /// </summary>
            public bool Contains(int groupid)
            {
                foreach (ContactGroupProperty item in this)
                {
                    if (item.GroupId == groupid) return true;
                }
                return false;
            }
        }

        public class ContactNormalPropertyList : NormalPropertyList<ContactNormalProperty, IContactNormalProperty>, IContactNormalPropertyList
        {
            #region Constructors
            public ContactNormalPropertyList() : base() { }
            public ContactNormalPropertyList(IEnumerable<IContactNormalProperty> collection) : base(collection) { }
            #endregion
        }

        public class ContactIMPropertyList : NormalPropertyList<ContactIMProperty, IContactIMProperty>, IContactIMPropertyList
        {
            #region Constructors
            public ContactIMPropertyList() : base() { }
            public ContactIMPropertyList(IEnumerable<IContactIMProperty> collection) : base(collection) { }
            #endregion
        }
        /// <summary>
        /// The inherited Add methods give an address only a label name; the address fields are set
        /// on the returned item.
        /// </summary>
        public class ContactAddressPropertyList : NamedPropertyList<AddressProperty, IAddressProperty>, IContactAddressPropertyList
        {
            #region Constructors
            public ContactAddressPropertyList() : base() { }
            public ContactAddressPropertyList(IEnumerable<IAddressProperty> collection) : base(collection) { }
            #endregion
        }

        /// <summary>
        /// Entries without a label; the constructor uses this type for nicknames and notes.
        /// </summary>
        public class ContactStringPropertyList : PropertyList<StringProperty, IContactStringProperty>, IContactStringPropertyList
        {
            #region Constructors
            public ContactStringPropertyList() : base() { }
            public ContactStringPropertyList(IEnumerable<IContactStringProperty> collection) : base(collection) { }
            #endregion

            /// <summary>
            /// Wraps the text in a new StringProperty, whose Id stays 0, and appends it.
            /// </summary>
            public IContactStringProperty Add(string value)
            {
                StringProperty property = new StringProperty(value);
                this.Add(property);
                return property;
            }
        }

        public class ContactOrganizationPropertyList : NamedPropertyList<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList
        {
            #region Constructors
            public ContactOrganizationPropertyList() : base() { }
            public ContactOrganizationPropertyList(IEnumerable<IOrganizationProperty> collection) : base(collection) { }
            #endregion

            /// <summary>
            /// Builds the property directly instead of going through Add(name), so it gets a random
            /// Id from OrganizationRecord and its Department stays null.
            /// </summary>
            public IOrganizationProperty Add(string name, string company, string title)
            {
                OrganizationProperty organization = new OrganizationProperty(name, company, title);
                base.Add(organization);
                return organization;
            }

            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return Add(labelId.ToString(), company, title);
            }
        }

        public class ContactDatePropertyList : NamedPropertyList<ContactDateProperty, IContactDateProperty>, IContactDatePropertyList
        {
            #region Constructors
            public ContactDatePropertyList() : base() { }
            public ContactDatePropertyList(IEnumerable<IContactDateProperty> collection) : base(collection) { }
            #endregion

            /// <summary>
            /// The new date keeps Id 0. Because date is typed as the interface, this.Add binds to
            /// Add(TI).
            /// </summary>
            public IContactDateProperty Add(string name, DateTime value)
            {
                IContactDateProperty date = new ContactDateProperty(name, value);
                this.Add(date);
                return date;
            }

            public IContactDateProperty Add(int labelId, DateTime value)
            {
                return Add(labelId.ToString(), value);
            }
        }
        #endregion
        #region Properties

        #region Contact Property
        /// <summary>
        /// One group membership. GroupId and Id read and write the same field, so setting either
        /// one changes both; for example, Add(7) on the list gives an item whose Id is also 7.
        /// </summary>
        public class ContactGroupProperty : IContactGroupProperty
        {

            internal Contact owner;

            public ContactGroupProperty()
            {

            }
            public ContactGroupProperty( Contact owner)
            {

                this.owner = owner;
            }
            private int id;

            #region IContactGroupProperty Members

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

            public int GroupId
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

            #endregion

            #region IContactProperty Members

            /// <summary>
            /// Always empty; a group entry has no label of its own.
            /// </summary>
            public string Name
            {
                get 
                {
                    return string.Empty;
                }
            }

            #endregion
        }

        /// <summary>
        /// The two-argument constructor sets only the label and value; Id, ServiceProvider and
        /// Primary keep their defaults (0, null, 0) until assigned.
        /// </summary>
        public class ContactIMProperty : IContactIMProperty
        {
             private String name;
            private String serviceValue;
            private int id;
            private String serviceProvider;
            private int primary;
            public ContactIMProperty()
            {

            }

            public ContactIMProperty(String name, String value)
            {
                this.name = name;
                this.serviceValue = value;
            }
        #region IContactIMProperty Members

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

            public string Name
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

            public string ServiceProvider
            {
                get
                {
                    return serviceProvider;
                }
                set
                {
                    serviceProvider = value;
                }
            }

            public string Value
            {
                get
                {
                    return serviceValue;
                }
                set
                {
                    serviceValue = value;
                }
            }

            #endregion

            #region IContactProperty Members


            public int Primary
            {
                get
                {
                    return primary;
                }
                set
                {
                    primary = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// Label-plus-text entry for emails, numbers, SIP addresses, websites and related contacts.
        /// Its Id starts at 0 and the lists never assign one, so several entries can share it.
        /// </summary>
        public class ContactNormalProperty : IContactNormalProperty
        {
            private string name;
            private string propertyValue;
            private int id;
            private int primary;
            public ContactNormalProperty()
            {
            }
            public ContactNormalProperty(string name, String value)
            {
                this.name = name;
                this.propertyValue = value;
            }
            #region IContactProperty Members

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
            public string Name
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

            #endregion

            #region IContactNormalProperty Members

            public string Value
            {
                get
                {
                    return propertyValue;
                }
                set
                {
                    propertyValue = value;
                }
            }

            #endregion

            #region IContactProperty Members


            public int Primary
            {
                get
                {
                    return primary;
                }
                set
                {
                    primary = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// The fields are public as well as wrapped by properties, so code can set them either way
        /// with the same effect.
        /// </summary>
        public class StringProperty : IContactStringProperty
        {
            public int id;
            public String strValue;
            public StringProperty()
            {
            }
            public StringProperty(String value)
            {
                this.strValue = value;
            }

            #region IContactStringProperty Members

            public string Value
            {
                get
                {
                    return strValue;
                }
                set
                {
                    strValue = value;
                }
            }

            #endregion

            #region IContactProperty Members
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

            #endregion
        }

        /// <summary>
        /// Every property delegates to an AddressRecord; the property object holds no address data
        /// of its own.
        /// </summary>
        public class AddressProperty : IAddressProperty
        {
            internal AddressRecord Record;
            public AddressProperty()
            {
                Record = new AddressRecord();
            }

            public AddressProperty(String name):this()
            {
                Record.name = name;
            }


            /// <summary>
            /// Wraps the given record rather than copying it, so setters here change the caller's
            /// record. A null record makes every accessor throw NullReferenceException.
            /// </summary>
            public AddressProperty(AddressRecord record)
            {
                this.Record = record;
            }

            public class AddressRecord
            {
                public int id;
                public String name;
                public String address;
                public String country;
                public String province;
                public String city;
                public String street;
                public String postcode;
                public String pobox;
                public String extendedData;
                public AddressRecord()
                {
                    // Uses the same shared generator as ContactRecord, so address ids and contact
                    // ids come from one sequence.
                    id = random.Next();
                }
            }


            #region IAddressProperty 成员

            public int Id
            {
                get
                {
                    return this.Record.id;
                }
                set
                {
                    this.Record.id = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.Record.name;
                }
                set
                {
                    this.Record.name = value;
                }
            }

            public string Address
            {
                get
                {
                    return this.Record.address;
                }
                set
                {
                    this.Record.address = value;
                }
            }

            public string Country
            {
                get
                {
                    return this.Record.country;
                }
                set
                {
                    this.Record.country = value;
                }
            }

            public string Province
            {
                get
                {
                    return this.Record.province;
                }
                set
                {
                    this.Record.province = value;
                }
            }

            public string City
            {
                get
                {
                    return this.Record.city;
                }
                set
                {
                    this.Record.city = value;
                }
            }

            public string Street
            {
                get
                {
                    return this.Record.street;
                }
                set
                {
                    this.Record.street = value;
                }
            }

            /// <summary>
            /// PostalCode and POBox are backed by the record's postcode and pobox fields.
            /// </summary>
            public string PostalCode
            {
                get
                {
                    return this.Record.postcode;
                }
                set
                {
                    this.Record.postcode = value;
                }
            }

            public string POBox
            {
                get
                {
                    return this.Record.pobox;
                }
                set
                {
                    this.Record.pobox = value;
                }
            }
            public string ExtendedData
            {
                get
                {
                    return this.Record.extendedData;
                }
                set
                {
                    this.Record.extendedData = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Every constructor creates or receives an OrganizationRecord through this(), so Record is
        /// not null after construction.
        /// </summary>
        public class OrganizationProperty : IOrganizationProperty
        {
            internal OrganizationRecord Record;
            public OrganizationProperty()
            {
                Record = new OrganizationRecord();
            }

            public OrganizationProperty(string name, string company, string title)
                : this()
            {
                Record.name = name;
                Record.company = company;
                Record.title = title;
            }

            /// <summary>
            /// The only constructor that also sets Department.
            /// </summary>
            public OrganizationProperty(string name, String department, string company, string title)
                : this()
            {
                Record.name = name;
                Record.department = department;
                Record.company = company;
                Record.title = title;
            }

            #region IOrganizationProperty 成员

            internal class OrganizationRecord : DataRecord
            {
                public int id;
                public String name;
                public String company;
                public String department;
                public String job;
                public String title;
                public String symbol;
                public String pronunciation;
                public String officelocation;
                public OrganizationRecord()
                {
                    id = random.Next();
                }
            }

            public int Id
            {
                get
                {
                    return this.Record.id;
                }
                set
                {
                    this.Record.id = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.Record.name;

                }
                set
                {
                    this.Record.name = value;
                }
            }

            public string Department
            {
                get
                {
                    return this.Record.department;
                }
                set
                {
                    this.Record.department = value;
                }
            }

            public string Company
            {
                get
                {
                    return this.Record.company;
                }
                set
                {
                    this.Record.company = value;
                }
            }

            public string Job
            {
                get
                {
                    return this.Record.job;
                }
                set
                {
                    this.Record.job = value;
                }
            }

            public string Title
            {
                get
                {
                    return this.Record.title;
                }
                set
                {
                    this.Record.title = value;
                }
            }

            public string Symbol
            {
                get
                {
                    return this.Record.symbol;
                }
                set
                {
                    this.Record.symbol = value;
                }
            }

            /// <summary>
            /// Backed by the record's pronunciation field.
            /// </summary>
            public string CompanyPronunciation
            {
                get
                {
                    return this.Record.pronunciation;
                }
                set
                {
                    this.Record.pronunciation = value;
                }
            }

            public string OfficeLocation
            {
                get
                {
                    return this.Record.officelocation;
                }
                set
                {
                    this.Record.officelocation = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// Labelled DateTime. The parameterless constructor leaves Value at DateTime.MinValue, Name
        /// null and Id 0.
        /// </summary>
        public class ContactDateProperty : IContactDateProperty
        {

            private DateTime dt;
            private int id;
            private string name;
            public ContactDateProperty()
            {

            }
            public ContactDateProperty(String name, DateTime value)
            {
                this.name = name;
                this.dt = value;
            }



            #region IContactDateProperty Members

            public DateTime Value
            {
                get
                {
                    return dt;
                }
                set
                {
                    this.dt = value;
                }
            }

            #endregion

            #region IContactProperty Members

            public int Id
            {
                get
                {
                    return id;
                }
                set
                {
                    this.id = value;
                }
            }
            public string Name
            {
                get
                {
                    return this.name;
                }
                set
                {
                    this.name = value;
                }
            }
           
            #endregion

        }
        #endregion

        #region IContactRecord
        /// <summary>
        /// Creates every list empty and then a new ContactRecord with a random Id. Only groups
        /// receives this contact as owner, so group items added through its typed Add overloads
        /// point back here.
        /// </summary>
        public Contact()
        {
            groups = new ContactGroupPropertyList(this);
            emails = new ContactNormalPropertyList();
            numbers = new ContactNormalPropertyList();
            ims = new ContactIMPropertyList();
            sip = new ContactNormalPropertyList();
            addresses = new ContactAddressPropertyList();
            organizations = new ContactOrganizationPropertyList();
            websites = new ContactNormalPropertyList();
            nicknames = new ContactStringPropertyList();
            notes = new ContactStringPropertyList();
            dates = new ContactDatePropertyList();
            relatedContacts = new ContactNormalPropertyList();
            socialMedias = new ContactIMPropertyList();
            Record = new ContactRecord();
        }

        /// <summary>
        /// Runs the public constructor first, so all lists and the record exist before the manager
        /// is stored.
        /// </summary>
        internal Contact(IOSClearUpManager owner)
            : this()
        {
            this.owner = owner;
        }

        #region IIntIdKeyDataItem Member

        /// <summary>
        /// Stored in Record, so it holds ContactRecord's random value until a caller overwrites it.
        /// </summary>
        public int Id
        {
            get
            {
                return Record.id;
            }
            set
            {
                Record.id = value;
            }
        }

        #endregion

        public string AccountName
        {
            get
            {
                return Record.accountname;
            }
            set
            {
                Record.accountname = value;
            }
        }

        public int NameId
        {
            get
            {
                return this.Record.nameid;
            }
            set
            {
                this.Record.nameid = value;
            }
        }

        /// <summary>
        /// The four name properties map to First, Middle, Last and Full of Record.name.
        /// </summary>
        public String GivenName
        {
            get
            {
                return this.Record.name.First;
            }
            set
            {
                this.Record.name.First = value;
            }
        }

        public String MiddleName
        {
            get
            {
                return this.Record.name.Middle;
            }
            set
            {
                this.Record.name.Middle = value;
            }
        }
        public String FamilyName
        {
            get
            {
                return Record.name.Last;
            }
            set
            {
                Record.name.Last = value;
            }
        }
        public String FullName
        {
            get
            {
                return Record.name.Full;
            }
            set
            {
                Record.name.Full = value;
            }
        }
        /// <summary>
        /// Stored separately from FullName and not derived from the name parts.
        /// </summary>
        public String FormalName
        {
            get
            {
                return Record.formalName;
            }
            set
            {
                Record.formalName = value;
            }
        }

        /// <summary>
        /// Picture and PictureData are separate fields; setting one does not update the other.
        /// </summary>
        public String Picture
        {
            get
            {
                return Record.picture;
            }
            set
            {
                Record.picture = value;
            }
        }

        public Byte[] PictureData
        {
            get
            {
                return Record.pictureData;
            }
            // The array is kept by reference, so later changes to it by the caller show through
            // this property.
            set
            {
                Record.pictureData = value;
            }
        }

        public String RingTone
        {
            get
            {
                return Record.ringTone;
            }
            set
            {
                Record.ringTone = value;
            }
        }

        /// <summary>
        /// Both times are plain fields; nothing here updates ModifiedTime when other properties
        /// change.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return Record.createTime;
            }
            set
            {
                Record.createTime = value;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return Record.modifyTime;
            }
            set
            {
                Record.modifyTime = value;
            }
        }



        public String Prefix
        {
            get
            {
                return Record.prefix;
            }
            set
            {
                Record.prefix = value;
            }
        }
        public String Suffix
        {
            get
            {
                return Record.suffix;
            }
            set
            {
                Record.suffix = value;
            }
        }
        public String GivenPronunciation
        {
            get
            {
                return Record.givenPronunciation;
            }
            set
            {
                Record.givenPronunciation = value;
            }
        }

        public String FamilyPronunciation
        {
            get
            {
                return Record.familyPronunciation;
            }
            set
            {
                Record.familyPronunciation = value;
            }
        }

        public string MiddlePronunciation
        {
            get
            {
                return Record.middlePronunciation;
            }
            set
            {
                Record.middlePronunciation = value;
            }
        }

        /// <summary>
        /// 是否收藏
        /// </summary>
        public bool Favorited
        {
            get
            {
                return Record.favorited;
            }
            set
            {
                Record.favorited = value;
            }
        }

        /// <summary>
        /// 标识该通信录的guid
        /// </summary>
        public string ExIdentify
        {
            get
            {
                return Record.exIdentify;
            }
            set
            {
                Record.exIdentify = value;
            }
        }
        /// <summary>
        /// 记录remark于ios的guid
        /// </summary>
        public string guid
        {
            get
            {
                return Record.guid;
            }
            set
            {
                Record.guid = value;
            }
        }

        /// <summary>
        /// Each list has a typed public getter and an explicit interface getter that return the
        /// same instance. There are no setters, so a contact's lists can only be changed by
        /// mutating them.
        /// </summary>
        public ContactGroupPropertyList Groups
        {
            get
            {
                return groups;
            }
        }
        IContactGroupPropertyList IContact.Groups
        {
            get
            {
                return groups;
            }
        }

        public ContactNormalPropertyList Emails
        {
            get
            {
                return emails;
            }
        }
        IContactNormalPropertyList IContact.Emails
        {
            get
            {
                return emails;
            }
        }

        public ContactNormalPropertyList PhoneNumbers
        {
            get
            {
                return numbers;
            }
        }
        IContactNormalPropertyList IContact.PhoneNumbers
        {
            get
            {
                return numbers;
            }
        }
        public ContactIMPropertyList IMAddresses
        {
            get
            {
                return ims;
            }
        }
        IContactIMPropertyList IContact.IMAddresses
        {
            get
            {
                return ims;
            }
        }
        public ContactAddressPropertyList Addresses
        {
            get
            {
                return addresses;
            }
        }
        IContactAddressPropertyList IContact.Addresses
        {

            get
            {
                return addresses;
            }
        }
        public ContactOrganizationPropertyList Organizations
        {
            get
            {
                return organizations;
            }
        }
        IContactOrganizationPropertyList IContact.Organizations
        {
            get
            {
                return organizations;
            }
        }
        public ContactNormalPropertyList Websites
        {
            get
            {
                return websites;
            }
        }
        IContactNormalPropertyList IContact.Websites
        {
            get
            {
                return websites;
            }
        }
        public ContactStringPropertyList NickNames
        {
            get
            {
                return nicknames;
            }
        }
        IContactStringPropertyList IContact.NickNames
        {
            get
            {
                return nicknames;
            }
        }
        public ContactStringPropertyList Notes
        {
            get
            {
                return notes;
            }
        }
        IContactStringPropertyList IContact.Notes
        {
            get
            {
                return notes;
            }
        }
        public ContactDatePropertyList Dates
        {
            get
            {
                return dates;
            }
        }
        IContactDatePropertyList IContact.Dates
        {
            get
            {
                return dates;
            }
        }
        public ContactNormalPropertyList Sips
        {
            get
            {
                return sip;
            }
        }
        IContactNormalPropertyList IContact.Sips
        {
            get
            {
                return sip;
            }
        }
        
        /// <summary>
        /// Kept in a field of Contact, not in Record, unlike AccountName.
        /// </summary>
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

        public ContactNormalPropertyList RelatedContacts
        {
            get
            {
                return relatedContacts;
            }
        }

        /// <summary>
        /// Uses the same element type as IMAddresses but is a separate list, created empty by the
        /// constructor.
        /// </summary>
        public ContactIMPropertyList SocialMedias
        {
            get
            {
                return socialMedias;
            }
        }

        #endregion

        #endregion

        #region IAccount 成员

        /// <summary>
        /// Null for contacts made with the public constructor.
        /// </summary>
        public IOSClearUpManager Manager
        {
            get { return owner; }
        }
        public AccountKind AccountKind
        {
            get
            {
                return accountType;
            }
            set
            {
                accountType = value;
            }
        }

        #endregion
    }
}

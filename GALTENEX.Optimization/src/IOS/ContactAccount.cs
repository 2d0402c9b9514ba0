using System;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Mutable holder for a contact account's name, kind and numeric id, read and written only
    /// through the IContactAccount properties with no checks on the values.
    /// </summary>
    internal class ContactAccount : IContactAccount
    {
        private String name;
        private AccountKind kind;
        private int id;
        /// <summary>
        /// Leaves name null, kind at the zero value of AccountKind and id at zero until the setters
        /// assign them.
        /// </summary>
        public ContactAccount(){}

        /// <summary>
        /// No id is taken here, so id stays zero until Id is set.
        /// </summary>
        public ContactAccount(String name, AccountKind kind)
        {
            this.name = name;
            this.kind = kind;
        }

        #region IContactAccount 成员

        public int Id
        {
            get
            {
                return this.id;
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

        public AccountKind Kind
        {
            get
            {
                return this.kind;
            }
            set
            {
                this.kind = value;
            }
        }

        #endregion
    }
}

/*
 * Holds one call-history record (who, when, how long and what kind of call), keyed by an integer
 * id fixed at construction.
 */
using System;

namespace GALTENEX.Optimization.IOS
{
    class CallHistory:ICallHistory,IObjectIdKeyDataItem
    {
        /// <summary>
        /// Each read boxes the int afresh, so compare ids with Equals rather than ==.
        /// </summary>
        public object Id
        {
            get
            {
                return id;
            }
        }

        public string Name
        {
            get;
            set;
        }
        public string Company
        {
            get;
            set;
        }
        public string Phone
        {
            get;
            set;
        }
    
        /// <summary>
        /// Null when no call time is set.
        /// </summary>
        public DateTime? Date
        {
            get;
            set;
        }
        public int Duration
        {
            get;
            set;
        }
        public CallHistoryType HistoryType
        {
            get;
            set;
        }
        /// <summary>
        /// Internal, so it is visible only inside this assembly.
        /// </summary>
        internal int AddressBookID
        {
            get;
            set;
        }
        /// <summary>
        /// The constructor is the only place that assigns it.
        /// </summary>
        private int id;
        public CallHistory(int id)
        {
            this.id = id;
        }
    }
}

/*
 * Defines the payloads used when data items change: a cloneable base record, plus two event
 * argument types that carry the affected item together with either its commit state or the action
 * being applied to it.
 */
using System;

namespace  ZALRELIN.Device
{
    public class DataRecord : ICloneable
    {
        public DataRecord()
        {
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // MemberwiseClone makes a shallow copy, so reference-type fields of a derived record
            // are shared between the original and the clone.
            return this.MemberwiseClone();
        }

        #endregion
    }

    public class DataItemCommitEventArgs : EventArgs
    {
        private IDataItem item;
        private DataItemState state;

        public DataItemCommitEventArgs(IDataItem item, DataItemState state)
        {
            this.item = item;
            this.state = state;
        }

        public IDataItem DataItem { get { return item; } }
        public DataItemState ItemState { get { return state; } }
    }

    public class DataItemChangeEventArgs : EventArgs
    {
        private DataItemAction action;
        private IDataItem row;

        public DataItemChangeEventArgs(IDataItem row, DataItemAction action)
        {
            this.row = row;
            this.action = action;
        }

        public DataItemAction Action { get { return action; } }
        public IDataItem DataItem { get { return row; } }
    }
}

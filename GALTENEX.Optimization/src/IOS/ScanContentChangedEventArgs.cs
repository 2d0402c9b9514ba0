using System;

namespace GALTENEX.Optimization.IOS
{
    public delegate void ScanContentChangedHandler(object sender, ScanContentChangedEventArgs e);

    public class ScanContentChangedEventArgs : EventArgs
    {
        private readonly object item;
        private readonly RecoverDataType dataType;
        private readonly int count;
        private readonly SESyncResult result;

        public ScanContentChangedEventArgs(object item, RecoverDataType dataType, int count, SESyncResult result)
        {
            this.item = item;
            this.dataType = dataType;
            this.count = count;
            this.result = result;
        }

        /// <summary>
        /// The item just found.
        /// </summary>
        public object Item
        {
            get { return item; }
        }

        public RecoverDataType DataType
        {
            get { return dataType; }
        }

        /// <summary>
        /// How many items were found so far.
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        public SESyncResult Result
        {
            get { return result; }
        }
    }
}

using System;

namespace GALTENEX.Optimization.Tasks
{
    public class SESyncCompletedEventArgs : EventArgs
    {
        private readonly SESyncResult result;
        private readonly int errorCode;
        private readonly string errorText;

        public SESyncCompletedEventArgs(object userState, SESyncResult result, int errorCode, string errorText)
        {
            this.result = result;
            this.errorCode = errorCode;
            this.errorText = errorText;
        }

        public SESyncResult Result
        {
            get { return result; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }

        public string ErrorText
        {
            get { return errorText; }
        }
    }
}

/*
 * A small exception hierarchy rooted at AppleException lets callers catch every error of this
 * group with one handler, or a single kind by its type. None of the constructors pass a message to
 * Exception, so Message keeps its default text. Only SyncRefusedException and CancelledException
 * carry data: a reason string exposed read-only through Reason.
 */
using System;

namespace GALTENEX.Optimization.IOS
{
    public class AppleException : Exception
    {
        public AppleException()
        {
        }
    }

    public class PlistException : AppleException
    {
        public PlistException()
        {
        }
    }

    public class MuxException : AppleException
    {
        public MuxException()
        {
        }
    }

    public class BadVersionException : AppleException
    {
        public BadVersionException()
        {
        }
    }

    public class SyncRefusedException : AppleException
    {
        private string reason;

        public SyncRefusedException(string reason)
        {
            this.reason = reason;
        }

        public string Reason
        {
            get { return reason; }
        }
    }

    public class CancelledException : AppleException
    {
        /// <summary>
        /// The empty default is always replaced by the constructor argument, so Reason can still be
        /// null.
        /// </summary>
        private string reason = string.Empty;

        public CancelledException(string reason)
        {
            this.reason = reason;
        }

        public string Reason
        {
            get { return reason; }
        }
    }

    public class WrongException : AppleException
    {
        public WrongException()
        {
        }
    }

    public class NoReadyException : AppleException
    {
        public NoReadyException()
        {
        }
    }

    public class SSLErrorException : AppleException
    {
        public SSLErrorException()
        {
        }
    }
}

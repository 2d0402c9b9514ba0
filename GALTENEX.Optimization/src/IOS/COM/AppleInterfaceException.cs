/*
 * A message-only exception type whose constructor hands the text unchanged to the base Exception.
 */
using System;

namespace GALTENEX.Optimization.IOS.COM
{
    /// <summary>
    /// 表示ios操作过程中产生的错误。
    /// </summary>
    public class AppleInterfaceException : Exception
    {
        public AppleInterfaceException(string message)
            :
            base(message)
        {
            
        }
    }
}

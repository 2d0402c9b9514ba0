/*
 * Registers a SQLite user function type, discarding any exception the registration throws.
 */
using System;
using System.Data.SQLite;

namespace System.Data.SQLite
{
    public static class SQLiteFunctionHelper
    {
        public static void SafeRegisterFunction(Type func)
        {
            try
            {
                SQLiteFunction.RegisterFunction(func);
            }
            catch (Exception)
            {
            }
        }
    }
}

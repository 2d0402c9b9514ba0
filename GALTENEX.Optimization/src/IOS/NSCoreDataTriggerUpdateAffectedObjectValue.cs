/*
 * Declares, through the SQLiteFunction attribute, a five-argument scalar SQL function with this
 * name for System.Data.SQLite. Each call logs the argument count at error level and returns the
 * string "Z_PK".
 */
using System;
using System.Data.SQLite;

namespace GALTENEX.Optimization.IOS
{
    [SQLiteFunction(Arguments = 5, Name = "NSCoreDataTriggerUpdateAffectedObjectValue", FuncType = FunctionType.Scalar)]
    public class NSCoreDataTriggerUpdateAffectedObjectValue : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            Loger.WriteLine(string.Format("NSCoreDataTriggerUpdateAffectedObjectValue is : , arguments is: {0}", args.Length),LogerLevel.Error);
            return "Z_PK";
        }
    }
}

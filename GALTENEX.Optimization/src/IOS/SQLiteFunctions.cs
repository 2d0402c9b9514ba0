/*
 * Registers SQLite functions with System.Data.SQLite through attributes, so SQL run on this
 * provider can call them by the attribute names. The scalar functions each take one text value and
 * turn it into a section number or a sort key. The two collations are registered by name only.
 * None of the classes shares state with another.
 */
using System;
using System.Data.SQLite;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// <seealso>http://www.sqlite.org/cvstrac/wiki?p=DatabaseIndexing</seealso>
    /// </summary>
    [SQLiteFunction(Name = "ML3Section", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class ML3Section : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // A NULL column arrives as DBNull, and it is given section 0, the same as an empty
            // string.
            if (args[0] is DBNull)
            {
                return 0;
            }
            var str = (string)args[0];
            if (str.Length == 0)
            {
                return 0;
            }
            // After upper-casing, the first character's code decides the section: 'A' (65) minus
            // '@' (64) gives 1 and 'Z' gives 26, so letters map to 1 through 26. A digit such as
            // '1' is below 'A' and comes back as its raw code, 49. Characters above 'Z', such as
            // '[', give 27 and higher.
            str = str.ToUpperInvariant();
            int section = (int)str[0];
            if (section >= (int)'A')
            {
                section -= (int)'@';
            }
            return section;
        }
    }

    /// <summary>
    /// <seealso>http://www.sqlite.org/cvstrac/wiki?p=DatabaseIndexing</seealso>
    /// </summary>
    [SQLiteFunction(Name = "ML3SortCollation", FuncType = FunctionType.Collation)]
    public class ML3SortCollation : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }

    /// <summary>
    /// <seealso>http://www.sqlite.org/cvstrac/wiki?p=DatabaseIndexing</seealso>
    /// </summary>
    [SQLiteFunction(Name = "ML3SearchCollation", FuncType = FunctionType.Collation)]
    public class ML3SearchCollation : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }

    /// <summary>
    /// <seealso>http://www.sqlite.org/cvstrac/wiki?p=DatabaseIndexing</seealso>
    /// </summary>
    [SQLiteFunction(Name = "iPhoneSortKey", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class iPhoneSortKey : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // NULL and empty strings both yield SQL NULL. Any other string is returned unchanged
            // as its own key.
            if (args[0] is DBNull)
            {
                return null;
            }
            var s = (string)args[0];
            if (s.Length == 0)
            {
                return null;
            }
            return s;
        }
    }

    /// <summary>
    /// <seealso>http://www.sqlite.org/cvstrac/wiki?p=DatabaseIndexing</seealso>
    /// </summary>
    [SQLiteFunction(Name = "iPhoneSortSection", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class iPhoneSortSection : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // Section 26 collects NULL, empty and non-letter values, after the 26 letter sections.
            if (args[0] is DBNull)
            {
                return 26;
            }
            var s = (string)args[0];
            if (s.Length == 0)
            {
                return 26;
            }
            var first = s[0];
            // The letter test is ASCII only and ignores case, so 'A' and 'a' both give 0, 'm'
            // gives 12, and 'Z' gives 25.
            if (first >= 'A' && first <= 'Z')
            {
                return first - 'A';
            }
            if (first >= 'a' && first <= 'z')
            {
                return first - 'a';
            }
            return 26;
        }
    }
}

/*
 * Enumerations listing the value kinds and the two serialized forms of a property list.
 */
using System;

namespace GALTENEX.Serialization
{
    public enum NSDataType : int
    {
        Unknown = 0,
        Null,
        Boolean,
        Integer,
        Real,
        Date,
        String,
        Data,
        Dict,
        Array
    }

    public enum NSPropertyListFormat : int
    {
        Unknown = 0,
        XML,
        Binary
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using PList = Claunia.PropertyList;

namespace GALTENEX.Serialization
{
	/// <summary>
	/// Reads XML and binary property lists into NSPropertyList / NSDictionary / NSArray and writes
	/// them back (plist-cil does the parsing and writing). Integers come back as int when they fit,
	/// else long; reals as double; data as byte[]; dates as DateTime; UIDs as {"CF$UID": n}.
	/// </summary>
	public static class PListHelper
	{
		private const string UidKey = "CF$UID";

		/// <summary>Reads a plist from a stream; null when it is not a readable plist.</summary>
		public static NSPropertyList LoadPropertyList(Stream stream)
		{
			try
			{
				return new NSPropertyList(FromPlist(PList.PropertyListParser.Parse(stream)));
			}
			catch (Exception ex)
			{
				Trace.WriteLine("LoadPropertyList failed: " + ex.Message);
				return null;
			}
		}

		/// <summary>Reads a plist from bytes; null when they are not a readable plist.</summary>
		public static NSPropertyList PropFromPlist(byte[] plist)
		{
			try
			{
				return new NSPropertyList(FromPlist(PList.PropertyListParser.Parse(plist)));
			}
			catch (Exception ex)
			{
				Trace.WriteLine("PropFromPlist failed: " + ex.Message);
				return null;
			}
		}

		/// <summary>Converts a plist (XML or binary) to XML plist bytes; xml is null when it is not readable.</summary>
		public static void Plist2XML(byte[] plist, out byte[] xml)
		{
			xml = null;
			NSPropertyList prop = PropFromPlist(plist);
			if (prop != null)
			{
				xml = Encoding.UTF8.GetBytes(ToPlist(prop.ContentObject, false).ToXmlPropertyList());
			}
		}

		/// <summary>Writes a binary plist; a dictionary that holds only "CF$UID" is written as a UID.</summary>
		public static byte[] ToPlist(NSDictionary dict)
		{
			return PList.BinaryPropertyListWriter.WriteToArray(ToPlist(dict, true));
		}

		/// <summary>Writes a binary plist; a dictionary that holds only "CF$UID" is written as a UID.</summary>
		public static byte[] ToPlist(NSPropertyList plist)
		{
			return PList.BinaryPropertyListWriter.WriteToArray(ToPlist(plist.ContentObject, true));
		}

		private static object FromPlist(PList.NSObject obj)
		{
			PList.NSDictionary dict = obj as PList.NSDictionary;
			if (dict != null)
			{
				NSDictionary result = new NSDictionary();
				foreach (var item in dict)
				{
					result.Add(item.Key, FromPlist(item.Value));
				}
				return result;
			}
			if (obj is PList.NSArray || obj is PList.NSSet)
			{
				NSArray result = new NSArray();
				foreach (PList.NSObject item in (System.Collections.IEnumerable)obj)
				{
					result.Add(FromPlist(item));
				}
				return result;
			}
			PList.NSNumber number = obj as PList.NSNumber;
			if (number != null)
			{
				if (number.isBoolean())
					return number.ToBool();
				if (number.isReal())
					return number.ToDouble();
				return Integer(number.ToLong());
			}
			if (obj is PList.NSString)
				return ((PList.NSString)obj).Content;
			if (obj is PList.NSData)
				return ((PList.NSData)obj).Bytes;
			if (obj is PList.NSDate)
				return ((PList.NSDate)obj).Date;
			if (obj is PList.UID)
				return new NSDictionary { { UidKey, Integer((long)((PList.UID)obj).ToUInt64()) } };
			throw new FormatException("Unsupported plist object " + obj.GetType().Name);
		}

		private static object Integer(long value)
		{
			if (value >= int.MinValue && value <= int.MaxValue)
				return (int)value;
			return value;
		}

		private static PList.NSObject ToPlist(object value, bool uids)
		{
			NSDictionary dict = value as NSDictionary;
			if (dict != null)
			{
				object uid;
				if (uids && dict.Count == 1 && dict.TryGetValue(UidKey, out uid) && (uid is int || uid is long))
				{
					return new PList.UID((ulong)Convert.ToInt64(uid));
				}
				PList.NSDictionary result = new PList.NSDictionary();
				foreach (var item in dict)
				{
					result.Add(item.Key, ToPlist(item.Value, uids));
				}
				return result;
			}
			NSArray array = value as NSArray;
			if (array != null)
			{
				PList.NSArray result = new PList.NSArray(array.Count);
				foreach (object item in array)
				{
					result.Add(ToPlist(item, uids));
				}
				return result;
			}
			if (value is byte[])
				return new PList.NSData((byte[])value);
			switch (Convert.GetTypeCode(value))
			{
				case TypeCode.String:
					return new PList.NSString((string)value);
				case TypeCode.Boolean:
					return new PList.NSNumber((bool)value);
				case TypeCode.DateTime:
					return new PList.NSDate((DateTime)value);
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return new PList.NSNumber(Convert.ToInt64(value));
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return new PList.NSNumber(Convert.ToDouble(value));
			}
			throw new ArgumentException("A property list cannot hold " + (value == null ? "null" : value.GetType().FullName));
		}
	}
}

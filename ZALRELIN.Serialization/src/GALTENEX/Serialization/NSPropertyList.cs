using System;

namespace GALTENEX.Serialization
{
	/// <summary>
	/// A whole property list: its root object, seen as a dictionary or an array.
	/// </summary>
	public class NSPropertyList
	{
		public NSPropertyList(object contentObject)
		{
			ContentObject = contentObject;
		}

		public object ContentObject { get; private set; }

		/// <summary>The root dictionary, or an empty one when the root is not a dictionary.</summary>
		public NSDictionary ContentDict
		{
			get { return ContentObject as NSDictionary ?? new NSDictionary(); }
		}

		/// <summary>The root array, or an empty one when the root is not an array.</summary>
		public NSArray ContentArray
		{
			get { return ContentObject as NSArray ?? new NSArray(); }
		}
	}
}

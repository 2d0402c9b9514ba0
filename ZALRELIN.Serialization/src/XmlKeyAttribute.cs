using System;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Marks a key member: the serializers write it even when its value did not change.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class XmlKeyAttribute : Attribute
	{
		public bool Key { get; set; } = true;
	}
}

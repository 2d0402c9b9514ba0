/*
 * Reads and writes the public instance fields and properties of objects to and from XmlElement
 * trees by reflection. It honours the XmlAttribute, XmlText, XmlIgnore, XmlElement, XmlArray,
 * XmlArrayItem, XmlRoot and XmlEnum attributes, plus DefaultValue. Reading walks each member to a
 * child element, attribute or text, then hands the raw value to SetMemberValue, which converts it
 * and logs failures to Trace instead of throwing. Writing first turns each value into its XML form
 * with GetMemberValue (XmlEnum names, base64 for byte arrays), then emits elements, attributes or
 * text. A second writing path takes a new and an old instance and emits only the members whose
 * values differ. The class keeps no state between calls.
 */
using System;
using System.Collections;
using System.Xml;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A simple xml serializer.
	/// </summary>
	public sealed class SimpleXmlSerializer
	{
		/// <summary>
		/// Nothing to set up; the serializer has no fields.
		/// </summary>
		public SimpleXmlSerializer()
		{
		}

		/// <summary>
		/// Activator.CreateInstance needs a public parameterless constructor on objType (value
		/// types always have one). The new instance is then filled member by member.
		/// </summary>
		public object Deserialize(XmlElement Node, System.Type objType)
		{
			object obj = CreateObject(objType);
			Deserialize(Node, obj, objType);
			return obj;
		}

		/// <summary>
		/// Members are taken from the runtime type of obj, so properties declared only on a
		/// subclass are read too. obj must not be null.
		/// </summary>
		public void Deserialize(XmlElement Node, object obj)
		{
			Type objType = obj.GetType();

			Deserialize(Node, obj, objType);
		}
		/// <summary>
		/// Fields are filled before properties. If obj implements IDeserializationCallback,
		/// OnDeserialization runs only after every member is set, with the source element passed as
		/// the sender argument.
		/// </summary>
		public void Deserialize(XmlElement Node, object obj, Type objType)
		{
			FieldInfo[] fieldInfos = objType.GetFields(BindingFlags.Instance | BindingFlags.Public);
			PropertyInfo[] propertyInfos = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			Deserialize(Node, obj, fieldInfos);
			Deserialize(Node, obj, propertyInfos);
			IDeserializationCallback callback = obj as IDeserializationCallback;
			if (callback != null)
				callback.OnDeserialization(Node);
		}
		/// <summary>
		/// Callers pass only FieldInfo and PropertyInfo arrays, so the null result is not reached
		/// from this class.
		/// </summary>
		Type GetMemberType(MemberInfo memberInfo)
		{
			FieldInfo fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				return fieldInfo.FieldType;
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				return propertyInfo.PropertyType;
			}
			return null;
		}
		void Deserialize(XmlElement Node, object obj, MemberInfo[] memberInfos)
		{
			foreach (MemberInfo memberInfo in memberInfos)
			{
				Type childType = GetMemberType(memberInfo);
				// byte[] is excluded because it is stored as base64 text, not as repeated item
				// elements. All other arrays go to the array path before their attributes are
				// examined here.
				if (childType.IsArray && childType != typeof(byte[]))
				{
					DeserializeChildArrayNode(Node, obj, memberInfo, childType);
				}
				else
				{
					// Only the first XmlAttribute, XmlText or XmlIgnore attribute found decides
					// the mapping. Unrelated attributes such as DefaultValue leave deserial true,
					// so the member is read from a child element as if it had no attributes.
					object[] attributes = memberInfo.GetCustomAttributes(true);
					if (attributes.Length == 0)
					{
						DeserializeChildNode(Node, obj, memberInfo, childType);
					}
					else
					{
						bool deserial = true;
						foreach (Attribute attribute in attributes)
						{
							if (attribute is XmlAttributeAttribute)
							{
								XmlAttributeAttribute xmlAttribute = (XmlAttributeAttribute)attribute;
								string attributeName = xmlAttribute.AttributeName;
								// Example: [XmlAttribute] on a member Id with no name reads
								// attribute "Id". If the attribute is absent, the member keeps its
								// current value.
								if (string.IsNullOrEmpty(attributeName))
									attributeName = memberInfo.Name;
								if (Node.HasAttribute(attributeName))
									SetMemberValue(memberInfo, obj, Node.GetAttribute(attributeName));
								deserial = false;
								break;
							}
							if (attribute is XmlTextAttribute)
							{
								// Empty inner text leaves the member unchanged instead of
								// assigning an empty string.
								if (!string.IsNullOrEmpty(Node.InnerText))
									SetMemberValue(memberInfo, obj, Node.InnerText);
								deserial = false;
								break;
							}
							else if (attribute is XmlIgnoreAttribute)
							{
								deserial = false;
								break;
							}
						}
						if (deserial)
							DeserializeChildNode(Node, obj, memberInfo, childType);
					}
				}
			}
		}
		/// <summary>
		/// Tries XmlEnum names first, comparing them case-insensitively with value.ToString(). On a
		/// match, the static enum field is read through InvokeMember. Otherwise Enum.Parse runs
		/// case-insensitively, accepting member names and numeric strings. Example: with
		/// [XmlEnum("lo")] Low, both "LO" and "low" give Low. For "xyz" the original string is
		/// returned, and the conversion in SetMemberValue then fails and is logged.
		/// </summary>
		public object XmlValueToEnumValue(Type enumType, object value)
		{
			FieldInfo[] fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField);
			foreach (FieldInfo memberInfo in fields)
			{
				XmlEnumAttribute xmlEnum = (XmlEnumAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlEnumAttribute), true);
				if (xmlEnum != null && string.Compare(xmlEnum.Name, value.ToString(), true) == 0)
				{
					return enumType.InvokeMember(memberInfo.Name, BindingFlags.GetField, null, value, null);
				}
			}
			try
			{
				return Enum.Parse(enumType, value.ToString(), true);
			}
			catch (ArgumentException)
			{
				return value;
			}
		}
		/// <summary>
		/// Converts a raw value in this order: base64 strings become byte arrays, enum strings
		/// become enum values, then Convert.ChangeType converts to non-generic member types, using
		/// the current culture for numbers. Generic member types receive the value as it is. Any
		/// exception is written to Trace and the member keeps its old value, so one bad value never
		/// stops the rest of the object.
		/// </summary>
		void SetMemberValue(MemberInfo memberInfo, object obj, object value)
		{
			FieldInfo fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				try
				{
					if (value is string && fieldInfo.FieldType.IsArray && fieldInfo.FieldType == typeof(byte[]))
						value = Convert.FromBase64String((string)value);
					if (value is string && fieldInfo.FieldType.IsEnum)
						value = XmlValueToEnumValue(fieldInfo.FieldType, value);
					if (!fieldInfo.FieldType.IsGenericType)
						value = Convert.ChangeType(value, fieldInfo.FieldType);
					fieldInfo.SetValue(obj, value);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(string.Format("Deserialize {0}.{1} error:", obj.GetType().FullName, memberInfo.Name) + ex.Message);
				}
				return;
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				try
				{
					if (value is string && propertyInfo.PropertyType.IsArray && propertyInfo.PropertyType == typeof(byte[]))
						value = Convert.FromBase64String((string)value);
					if (value is string && propertyInfo.PropertyType.IsEnum)
						value = XmlValueToEnumValue(propertyInfo.PropertyType, value);
					if (!propertyInfo.PropertyType.IsGenericType)
						value = Convert.ChangeType(value, propertyInfo.PropertyType);
					propertyInfo.SetValue(obj, value, null);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(string.Format("Deserialize {0}.{1} error:", obj.GetType().FullName, memberInfo.Name) + ex.Message);
				}
				return;
			}
		}
		/// <summary>
		/// With XmlElement, array items are read straight from Node's own children (a flat list),
		/// named by ElementName or the member name. Otherwise a wrapper child is found
		/// case-insensitively, named by XmlArray or the member name. elementName is then cleared so
		/// DeserializeArray picks the item name. Example: int[] Values with no attributes reads
		/// &lt;Values&gt;&lt;Int32&gt;1&lt;/Int32&gt;&lt;Int32&gt;2&lt;/Int32&gt;&lt;/Values&gt; as
		/// {1, 2}.
		/// </summary>
		void DeserializeChildArrayNode(XmlElement Node, object obj, MemberInfo memberInfo, Type childType)
		{
			string elementName = string.Empty;
			XmlElementAttribute xmlElement = (XmlElementAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlElementAttribute), true);
			if (xmlElement != null)
				elementName = xmlElement.ElementName;
			else
			{
				XmlArrayAttribute xmlArray = (XmlArrayAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayAttribute), true);
				if (xmlArray != null)
					elementName = xmlArray.ElementName;
			}
			if (string.IsNullOrEmpty(elementName))
				elementName = memberInfo.Name;
			XmlElement ele;
			if (xmlElement != null)
			{
				ele = Node;
			}
			else
			{
				ele = GetChildElement(Node, elementName);
				elementName = string.Empty;
			}
			if (ele != null)
			{
				object childObj = DeserializeArray(ele, memberInfo, childType, elementName);
				SetMemberValue(memberInfo, obj, childObj);
			}
		}
		void DeserializeChildNode(XmlElement Node, object obj, MemberInfo memberInfo, Type childType)
		{
			string elementName = string.Empty;
			XmlElementAttribute xmlElement = (XmlElementAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlElementAttribute), true);
			if (xmlElement != null)
				elementName = xmlElement.ElementName;
			if (string.IsNullOrEmpty(elementName))
				elementName = memberInfo.Name;

			// Takes the first direct child of any node type whose name matches case-insensitively.
			// A missing child leaves the member untouched.
			XmlNode childNode = GetChildNode(Node, elementName);
			XmlElement ele = childNode as XmlElement;
			if (ele != null)
			{
				object childObj = DeserializeChildObject(ele, memberInfo, childType);
				SetMemberValue(memberInfo, obj, childObj);
			}
			else if (childNode != null)
			{
				// A matching node that is not an element still supplies its InnerText as the raw
				// value.
				SetMemberValue(memberInfo, obj, childNode.InnerText);
			}
		}
		/// <summary>
		/// Order matters here. Nested non-enum types are always read recursively, even nested
		/// structs. Enums, other value types, strings and byte[] yield text or enum values that
		/// SetMemberValue converts. string implements IEnumerable, so it is tested before the
		/// IEnumerable check, which sends collections to DeserializeEnumerable. Everything else is
		/// read recursively as an object.
		/// </summary>
		object DeserializeChildObject(XmlElement childEle, MemberInfo memberInfo, Type childType)
		{
			object childObj = null;
			if (childType.IsNested && !childType.IsEnum)
				childObj = Deserialize(childEle, childType);
			else if (childType.IsEnum)
				childObj = XmlValueToEnumValue(childType, childEle.InnerText);
			else if (childType.IsValueType)
				childObj = childEle.InnerText;
			else if (childType.IsPrimitive || childType == typeof(string) || childType == typeof(byte[]))
				childObj = childEle.InnerText;
			else if (HasInterface(childType, typeof(IEnumerable)))
				childObj = DeserializeEnumerable(childEle, memberInfo, childType);
			else
				childObj = Deserialize(childEle, childType);
			return childObj;
		}

		/// <summary>
		/// Unlike DeserializeChildObject, array items are converted here to their final type,
		/// because the whole array is assigned at once. Nested value types fail the second test and
		/// are read recursively. A conversion exception is not caught on this path and leaves the
		/// public Deserialize call.
		/// </summary>
		object DeserializeArrayItem(XmlElement childEle, Type childType)
		{
			object childObj = null;
			if (childType.IsEnum)
				childObj = XmlValueToEnumValue(childType, childEle.InnerText);
			else if (!childType.IsNested && childType.IsValueType)
				childObj = Convert.ChangeType(childEle.InnerText, childType);
			else if (childType.IsPrimitive || childType == typeof(string))
				childObj = childEle.InnerText;
			else
				childObj = Deserialize(childEle, childType);
			return childObj;
		}

		/// <summary>
		/// Looks only at direct children and matches names case-insensitively, returning the first
		/// matching element.
		/// </summary>
		XmlElement GetChildElement(XmlElement Node, string eleName)
		{
			foreach (XmlNode node in Node.ChildNodes)
			{
				XmlElement ele = node as XmlElement;
				if (ele != null && string.Compare(node.Name, eleName, true) == 0)
					return ele;
			}
			return null;
		}
		/// <summary>
		/// Same as GetChildElement but returns any node type, so text-like nodes can match as well.
		/// </summary>
		XmlNode GetChildNode(XmlElement Node, string eleName)
		{
			foreach (XmlNode node in Node.ChildNodes)
			{
				if (string.Compare(node.Name, eleName, true) == 0)
					return node;
			}
			return null;
		}

		/// <summary>
		/// Compares interface types for exact equality, so only a type that implements the
		/// non-generic interface itself matches.
		/// </summary>
		bool HasInterface(Type type, Type intf)
		{
			Type[] intfTypes = type.GetInterfaces();
			foreach (Type tp in intfTypes)
			{
				if (tp == intf)
					return true;
			}
			return false;
		}

		/// <summary>
		/// An empty elementName means items sit inside a wrapper. Their name then comes from
		/// XmlArrayItem (which may also override the item type) or from the element type's short
		/// name, for example "String" for string[]. Item names here match case-sensitively, and
		/// other children are skipped. No matches give a zero-length array of elementType.
		/// </summary>
		object DeserializeArray(XmlElement Node, MemberInfo memberInfo, Type childType, string elementName)
		{
			Type elementType = childType.GetElementType();
			if (string.IsNullOrEmpty(elementName))
			{
				XmlArrayItemAttribute itemAttr = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayItemAttribute), true);
				if (itemAttr != null)
				{
					elementName = itemAttr.ElementName;
					if (itemAttr.Type != null)
						elementType = itemAttr.Type;
				}
				else
					elementName = elementType.Name;
			}
			ArrayList childTypeList = new ArrayList();
			foreach (XmlNode node in Node.ChildNodes)
			{
				XmlElement ele = node as XmlElement;
				if (ele != null && ele.Name == elementName)
				{
					object childObj = DeserializeArrayItem(ele, elementType);
					childTypeList.Add(childObj);
				}
			}
			return childTypeList.ToArray(elementType);
		}

		object DeserializeEnumerable(XmlElement Node, MemberInfo memberInfo, Type childType)
		{
			// The collection type needs a public parameterless constructor and must implement
			// IEnumerable, or the cast throws.
			IEnumerable enumerableObj = (IEnumerable)CreateObject(childType);
			MethodInfo methodInfo = childType.GetMethod("Add", new Type[] { typeof(object) });

			XmlArrayItemAttribute xmlItem = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayItemAttribute), true);
			// Items are read only when the member has XmlArrayItem with a Type and the collection
			// has Add(object). Otherwise an empty collection is returned.
			if (xmlItem != null && xmlItem.Type != null && methodInfo != null)
			{
				string itemEleName = xmlItem.ElementName;
				Type itemType = xmlItem.Type;

				foreach (XmlNode node in Node.ChildNodes)
				{
					// The item name is resolved on the first pass and reused: ElementName, then
					// XmlRoot on the item type, then the item type's Name. Matching against node
					// names is case-sensitive.
					if (string.IsNullOrEmpty(itemEleName))
					{
						XmlRootAttribute xmlRoot = (XmlRootAttribute)Attribute.GetCustomAttribute(itemType, typeof(XmlRootAttribute), true);
						if (xmlRoot != null)
							itemEleName = xmlRoot.ElementName;
					}
					if (string.IsNullOrEmpty(itemEleName))
						itemEleName = itemType.Name;
					if (node.NodeType == XmlNodeType.Element && itemEleName == node.Name)
					{
						XmlElement itemEle = (XmlElement)node;
						object childObj = Deserialize(itemEle, itemType);
						methodInfo.Invoke(enumerableObj, new object[] { childObj });
					}
				}
			}
			return enumerableObj;
		}

		/// <summary>
		/// Throws for abstract types, interfaces and types without a public parameterless
		/// constructor.
		/// </summary>
		object CreateObject(Type objType)
		{
			return Activator.CreateInstance(objType);
		}

		void SerializeChildNode(XmlElement Node, object obj, MemberInfo memberInfo, object childObj)
		{
			Type childType = childObj.GetType();
			// A value equal to its DefaultValue produces no element at all, so reading it back
			// leaves the member at whatever the new instance holds.
			if (IsDefaultValue(memberInfo, childType, childObj))
				return;
			string elementName = string.Empty;
			XmlElementAttribute xmlElement = (XmlElementAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlElementAttribute), true);
			if (xmlElement != null)
				elementName = xmlElement.ElementName;
			else
			{
				XmlArrayAttribute xmlArray = (XmlArrayAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayAttribute), true);
				if (xmlArray != null)
					elementName = xmlArray.ElementName;
			}
			if (string.IsNullOrEmpty(elementName))
				elementName = memberInfo.Name;
			// An array with XmlElement is written flat into Node, one element per item, with no
			// wrapper. Arrays without it get a wrapper element and reach SerializeEnumerable
			// through SerializeObject.
			if (childType.IsArray && xmlElement != null)
			{
				if (string.IsNullOrEmpty(xmlElement.ElementName))
					SerializeArray(Node, memberInfo, (Array)childObj, memberInfo.Name);
				else
					SerializeArray(Node, memberInfo, (Array)childObj, elementName);
			}
			else
			{
				XmlElement childEle = Node.OwnerDocument.CreateElement(elementName);
				Node.AppendChild(childEle);
				SerializeObject(childEle, memberInfo, childType, childObj);
			}
		}
		void SerializeObject(XmlElement childEle, MemberInfo memberInfo, Type childType, object childObj)
		{
			// Primitives, strings and value types (non-nested, or enums) are written with
			// ToString, so numbers and dates follow the current culture. Arrays and collections
			// are IEnumerable and are written item by item. Other objects recurse with the runtime
			// type's members.
			if ((!childType.IsNested || childType.IsEnum) && (childType.IsPrimitive || childObj is string || childType.IsValueType))
				childEle.InnerText = childObj.ToString();
			else if (childObj is IEnumerable)
				SerializeEnumerable(childEle, memberInfo, (IEnumerable)childObj);
			else
				Serialize(childEle, childObj);
		}
		/// <summary>
		/// Each item becomes its own element appended directly to Node and is written with the
		/// declared element type. Example: string[] Tags with [XmlElement("Tag")] produces sibling
		/// &lt;Tag&gt; elements.
		/// </summary>
		void SerializeArray(XmlElement Node, MemberInfo memberInfo, Array array, string elementName)
		{
			Type elementType = array.GetType().GetElementType();
			if (string.IsNullOrEmpty(elementName))
			{
				XmlArrayItemAttribute itemAttr = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayItemAttribute), true);
				if (itemAttr != null)
				{
					elementName = itemAttr.ElementName;
					if (itemAttr.Type != null)
						elementType = itemAttr.Type;
				}
				else
					elementName = elementType.Name;
			}

			foreach (object childObj in array)
			{
				XmlElement childEle = Node.OwnerDocument.CreateElement(elementName);
				Node.AppendChild(childEle);
				SerializeObject(childEle, memberInfo, elementType, childObj);
			}
		}

		/// <summary>
		/// A non-empty XmlArrayItem ElementName names every item. Otherwise each item uses XmlRoot
		/// on its runtime type, or else that type's Name. Example: an ArrayList holding "a" with no
		/// attributes gives &lt;String&gt;a&lt;/String&gt;. Only primitives and strings are written
		/// as text; other items, structs included, recurse into their public members.
		/// </summary>
		void SerializeEnumerable(XmlElement Node, MemberInfo memberInfo, IEnumerable enumerable)
		{
			string elementName = string.Empty;
			XmlArrayItemAttribute xmlItem = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayItemAttribute), true);
			if (xmlItem != null)
				elementName = xmlItem.ElementName;
			foreach (object childObj in enumerable)
			{
				string itemEleName = string.Empty;
				Type itemType = childObj.GetType();
				if (string.IsNullOrEmpty(elementName))
				{
					XmlRootAttribute xmlRoot = (XmlRootAttribute)Attribute.GetCustomAttribute(itemType, typeof(XmlRootAttribute), true);
					if (xmlRoot != null)
						itemEleName = xmlRoot.ElementName;
				}
				else
					itemEleName = elementName;
				if (string.IsNullOrEmpty(itemEleName))
					itemEleName = itemType.Name;

				XmlElement childEle = Node.OwnerDocument.CreateElement(itemEleName);
				Node.AppendChild(childEle);
				if (itemType.IsPrimitive || childObj is string)
					SerializeObject(childEle, memberInfo, itemType, childObj);
				else
					Serialize(childEle, childObj);
			}
		}
		/// <summary>
		/// The DefaultValue is converted to the value's runtime type first, so [DefaultValue(0)] on
		/// a long compares 0L with 0L and matches. If that conversion throws, the raw attribute
		/// value is compared instead. Without the attribute, no value counts as default.
		/// </summary>
		bool IsDefaultValue(MemberInfo memberInfo, Type childType, object childObj)
		{
			DefaultValueAttribute defVal = (DefaultValueAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(DefaultValueAttribute), true);
			if (defVal != null)
			{
				try
				{
					object val = Convert.ChangeType(defVal.Value, childType);
					return childObj.Equals(val);
				}
				catch (Exception)
				{
				}
				return childObj.Equals(defVal.Value);
			}
			return false;
		}
		void Serialize(XmlElement Node, object obj, MemberInfo[] memberInfos)
		{
			foreach (MemberInfo memberInfo in memberInfos)
			{
				object childObj = GetMemberValue(memberInfo, obj);
				// Null values produce nothing, so reading back keeps whatever the target instance
				// already holds.
				if (childObj == null)
					continue;
				Type childType = childObj.GetType();
				// Strings are never arrays; this lets base64 byte data, already a string, fall
				// through to the text and element handling.
				if (childType.IsArray && !(childObj is string))
				{
					SerializeChildNode(Node, obj, memberInfo, childObj);
				}
				else
				{
					object[] attributes = memberInfo.GetCustomAttributes(true);
					if (attributes.Length == 0)
					{
						SerializeChildNode(Node, obj, memberInfo, childObj);
					}
					else
					{
						bool serial = true;
						foreach (Attribute attribute in attributes)
						{
							if (attribute is XmlAttributeAttribute)
							{
								XmlAttributeAttribute xmlAttribute = (XmlAttributeAttribute)attribute;
								string attributeName = xmlAttribute.AttributeName;
								if (string.IsNullOrEmpty(attributeName))
									attributeName = memberInfo.Name;
								if (!IsDefaultValue(memberInfo, childType, childObj))
									Node.SetAttribute(attributeName, childObj.ToString());
								serial = false;
								break;
							}
							if (attribute is XmlTextAttribute)
							{
								if (!IsDefaultValue(memberInfo, childType, childObj))
									Node.InnerText = childObj.ToString();
								serial = false;
								break;
							}
							else if (attribute is XmlIgnoreAttribute)
							{
								serial = false;
								break;
							}
						}
						if (serial)
							SerializeChildNode(Node, obj, memberInfo, childObj);
					}
				}
			}
		}

		/// <summary>
		/// The child is named by XmlRoot or the runtime type's Name, and the filled element is
		/// returned.
		/// </summary>
		public XmlElement SerializeToNewChild(XmlElement Node, object obj)
		{
			string objEleName;
			XmlRootAttribute xmlRoot = (XmlRootAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(XmlRootAttribute), true);
			if (xmlRoot != null)
				objEleName = xmlRoot.ElementName;
			else
				objEleName = obj.GetType().Name;
			XmlElement childEle = XmlUtils.CheckAddChildElement(Node, objEleName);
			Serialize(childEle, obj);
			return childEle;
		}
		/// <summary>
		/// Appends to Node without clearing it, fields first and then properties of the runtime
		/// type.
		/// </summary>
		public void Serialize(XmlElement Node, object obj)
		{
			Type objType = obj.GetType();
			FieldInfo[] fieldInfos = objType.GetFields(BindingFlags.Instance | BindingFlags.Public);
			PropertyInfo[] propertyInfos = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			Serialize(Node, obj, fieldInfos);
			Serialize(Node, obj, propertyInfos);
		}
		/// <summary>
		/// Returns the XmlEnum name of the enum field equal to value. If that field has no XmlEnum,
		/// or nothing equals value (as with combined flags), value is returned unchanged and later
		/// written with ToString.
		/// </summary>
		public object GetEnumValue(Type enumType, object value)
		{
			FieldInfo[] fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField);
			foreach (FieldInfo memberInfo in fields)
			{
				object val = enumType.InvokeMember(memberInfo.Name, BindingFlags.GetField, null, value, null);
				if (val.Equals(value))
				{
					XmlEnumAttribute xmlEnum = (XmlEnumAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlEnumAttribute), true);
					if (xmlEnum != null)
						return xmlEnum.Name;
					else
						break;
				}
			}
			return value;
		}
		/// <summary>
		/// Produces the form that is written. Enums become XmlEnum names where present,
		/// generic-typed values pass through, and byte arrays become base64 strings written as a
		/// single text element. A getter that throws is logged and yields null, which makes the
		/// caller skip the member.
		/// </summary>
		object GetMemberValue(MemberInfo memberInfo, object obj)
		{
			FieldInfo fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				try
				{
					object value = fieldInfo.GetValue(obj);
					if (fieldInfo.FieldType.IsEnum)
						return GetEnumValue(fieldInfo.FieldType, value);
					if (fieldInfo.FieldType.IsGenericType)
						return value;
					if (value is byte[])
						return Convert.ToBase64String((byte[])value);
					return fieldInfo.FieldType.IsInterface ? Convert.ChangeType(value, fieldInfo.FieldType) : value;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
				}
				return null;
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				try
				{
					object value = propertyInfo.GetValue(obj, null);
					if (propertyInfo.PropertyType.IsEnum)
						return GetEnumValue(propertyInfo.PropertyType, value);
					if (propertyInfo.PropertyType.IsGenericType)
						return value;
					if (value is byte[])
						return Convert.ToBase64String((byte[])value);
					return propertyInfo.PropertyType.IsInterface ? Convert.ChangeType(value, propertyInfo.PropertyType) : value;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
				}
				return null;
			}
			return null;
		}
		/// <summary>
		/// Uses the given objType, not the runtime type of newObj, for both the element name and
		/// the member list.
		/// </summary>
		public void SerializeToNewChild(XmlElement Node, System.Type objType, object newObj, object oldObj)
		{
			string objEleName;
			XmlRootAttribute xmlRoot = (XmlRootAttribute)Attribute.GetCustomAttribute(objType, typeof(XmlRootAttribute), true);
			if (xmlRoot != null)
				objEleName = xmlRoot.ElementName;
			else
				objEleName = objType.Name;
			XmlElement childEle = XmlUtils.CheckAddChildElement(Node, objEleName);
			Serialize(childEle, objType, newObj, oldObj);
		}
		/// <summary>
		/// Both instances are read with objType's MemberInfo objects. A null oldObj makes every
		/// read on it throw inside GetMemberValue, which returns null, so every non-null member of
		/// newObj counts as changed.
		/// </summary>
		public void Serialize(XmlElement Node, System.Type objType, object newObj, object oldObj)
		{
			FieldInfo[] fieldInfos = objType.GetFields(BindingFlags.Instance | BindingFlags.Public);
			PropertyInfo[] propertyInfos = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

			Serialize(Node, newObj, oldObj, fieldInfos);
			Serialize(Node, newObj, oldObj, propertyInfos);
		}
		void Serialize(XmlElement Node, object newObj, object oldObj, MemberInfo[] memberInfos)
		{
			foreach (MemberInfo memberInfo in memberInfos)
			{
				object childObj = GetMemberValue(memberInfo, newObj);
				object oldChildObj = GetMemberValue(memberInfo, oldObj);
				if (childObj == null)
					continue;
				// Unchanged members are skipped. Arrays and other reference values compare with
				// Equals, so they are skipped only when they are the same instance or define their
				// own equality.
				if (IsSameValue(memberInfo, childObj, oldChildObj))
					continue;
				Type childType = childObj.GetType();
				if (childType.IsArray)
				{
					SerializeChildNode(Node, newObj, memberInfo, childObj, oldChildObj);
				}
				else
				{
					object[] attributes = memberInfo.GetCustomAttributes(true);
					if (attributes.Length == 0)
					{
						SerializeChildNode(Node, newObj, memberInfo, childObj, oldChildObj);
					}
					else
					{
						bool serial = true;
						foreach (Attribute attribute in attributes)
						{
							if (attribute is XmlAttributeAttribute)
							{
								XmlAttributeAttribute xmlAttribute = (XmlAttributeAttribute)attribute;
								string attributeName = xmlAttribute.AttributeName;
								if (string.IsNullOrEmpty(attributeName))
									attributeName = memberInfo.Name;
								if (!IsDefaultValue(memberInfo, childType, childObj))
									Node.SetAttribute(attributeName, childObj.ToString());
								serial = false;
								break;
							}
							if (attribute is XmlTextAttribute)
							{
								if (!IsDefaultValue(memberInfo, childType, childObj))
									Node.InnerText = childObj.ToString();
								serial = false;
								break;
							}
							else if (attribute is XmlIgnoreAttribute)
							{
								serial = false;
								break;
							}
						}
						if (serial)
							SerializeChildNode(Node, newObj, memberInfo, childObj, oldChildObj);
					}
				}
			}
		}
		/// <summary>
		/// A member whose XmlKeyAttribute has Key true is always treated as changed and always
		/// written. Other values match by reference or by Equals on the converted forms, so two
		/// byte arrays with equal contents compare as equal base64 strings.
		/// </summary>
		bool IsSameValue(MemberInfo memberInfo, object newChildObj, object oldChildObj)
		{
			XmlKeyAttribute xmlKey = (XmlKeyAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlKeyAttribute), true);
			if (xmlKey != null && xmlKey.Key)
			{
				return false;
			}
			if (newChildObj == oldChildObj)
				return true;
			else if (newChildObj != null)
				return newChildObj.Equals(oldChildObj);
			else if (oldChildObj != null)
				return oldChildObj.Equals(newChildObj);
			return false;
		}
		void SerializeChildNode(XmlElement Node, object obj, MemberInfo memberInfo, object newChildObj, object oldChildObj)
		{
			Type childType = newChildObj.GetType();
			// Unlike the single-object SerializeChildNode, no DefaultValue check happens here, so
			// a changed value equal to its default is still written.
			if (IsSameValue(memberInfo, newChildObj, oldChildObj))
				return;
			string elementName = string.Empty;
			XmlElementAttribute xmlElement = (XmlElementAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlElementAttribute), true);
			if (xmlElement != null)
				elementName = xmlElement.ElementName;
			else
			{
				XmlArrayAttribute xmlArray = (XmlArrayAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayAttribute), true);
				if (xmlArray != null)
					elementName = xmlArray.ElementName;
			}
			if (string.IsNullOrEmpty(elementName))
				elementName = memberInfo.Name;
			if (childType.IsArray && xmlElement != null)
			{
				// Flattened arrays are written in full through SerializeArray, not compared item
				// by item.
				SerializeArray(Node, memberInfo, (Array)newChildObj, elementName);
			}
			else
			{
				XmlElement childEle = Node.OwnerDocument.CreateElement(elementName);
				Node.AppendChild(childEle);
				SerializeObject(childEle, memberInfo, childType, newChildObj, oldChildObj);
			}
		}
		/// <summary>
		/// Nested objects recurse through the two-instance Serialize with the old member value, so
		/// only their changed members are written. Collections are written in full through
		/// SerializeEnumerable.
		/// </summary>
		void SerializeObject(XmlElement childEle, MemberInfo memberInfo, Type childType, object newChildObj, object oldChildObj)
		{
			if ((!childType.IsNested || childType.IsEnum) && (childType.IsPrimitive || childType == typeof(string) || childType.IsValueType))
				childEle.InnerText = newChildObj.ToString();
			else if (newChildObj is IEnumerable)
				SerializeEnumerable(childEle, memberInfo, (IEnumerable)newChildObj);
			else
				Serialize(childEle, childType, newChildObj, oldChildObj);
		}
	}
}

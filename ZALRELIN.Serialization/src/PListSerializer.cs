/*
 * Maps .NET objects to and from a property-list tree of NSDictionary and NSArray nodes by
 * reflecting over public instance fields and properties. It reuses System.Xml.Serialization
 * attributes (XmlElement, XmlAttribute, XmlText, XmlArray, XmlArrayItem, XmlEnum, XmlRoot,
 * XmlIgnore) to pick key names and to skip members. Deserialization finds each member's key,
 * builds child objects from nested dictionaries and arrays, and sends every assignment through
 * SetMemberValue, which converts the raw value and logs failures to Trace instead of throwing.
 * Serialization runs the other way through SerializeChildNode and SerializeObject, skipping null
 * members and members equal to their DefaultValueAttribute. A second serialization path takes a
 * new and an old object and writes only members whose values differ, and GetChanges compares two
 * fully serialized dictionaries key by key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GALTENEX.Serialization;



namespace ZALRELIN.Serialization
{
    ///<summary>
    /// 序列化帮助类
    ///</summary>
    public sealed class PListSerializer
    {

        /// <summary>
        /// The class has no fields, so each method works only from its arguments.
        /// </summary>
        public PListSerializer()
        {

        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="Node"></param>
        /// <returns></returns>
        public object Deserialize(NSPropertyList proplist, Type objType)
        {
            // CreateObject calls Activator.CreateInstance, so objType needs a public parameterless
            // constructor, or must be a value type; otherwise this throws before any content is
            // read.
            object retObj = this.CreateObject(objType);

            // Only public instance members are looked at, here and in every other reflection walk
            // in this class.
            System.Reflection.FieldInfo[] fis = objType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            System.Reflection.PropertyInfo[] pis = objType.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            MemberInfo memInfo = null;

            // Picks the first public field without XmlIgnore and stops there.
            foreach (System.Reflection.FieldInfo fi in fis)
            {
                object[] ignoreAttributes = fi.GetCustomAttributes(typeof(System.Xml.Serialization.XmlIgnoreAttribute), true);
                if (ignoreAttributes.Length == 0)
                {
                    memInfo = fi;
                    break;
                }
            }

            // The property loop assigns memInfo again when it finds a non-ignored property, so a
            // property wins over a field. Example: a type with field A and property Items ends
            // with memInfo = Items. The whole list content goes into that single member.
            foreach (System.Reflection.PropertyInfo pi in pis)
            {
                object[] ignoreAttributes = pi.GetCustomAttributes(typeof(System.Xml.Serialization.XmlIgnoreAttribute), true);
                if (ignoreAttributes.Length == 0)
                {
                    memInfo = pi;
                    break;
                }
            }
            // With no content, or no usable member, the caller gets a freshly constructed object
            // with default member values.
            if (proplist.ContentObject == null || memInfo == null) return retObj;

            object value = null;

            // Only NSArray and NSDictionary content is handled. Any other content leaves value
            // null, so the object is returned as constructed.
            if (proplist.ContentObject is NSArray)
            {
                // Passes an empty element name so that DeserializeArray derives the item type from
                // XmlArrayItem or from the member's element type. DeserializeArray calls
                // GetElementType, so this branch expects the chosen member to be typed as an
                // array.
                value = DeserializeArray(proplist.ContentObject as NSArray, memInfo, this.GetMemberType(memInfo), string.Empty);
            }
            else if (proplist.ContentObject is NSDictionary)
            {
                // A dictionary root becomes a new instance of the member's type through the public
                // two-argument overload. That overload has the same parameterless-constructor
                // requirement.
                value = Deserialize(proplist.ContentObject as NSDictionary, GetMemberType(memInfo));
            }

            // SetMemberValue converts the value to the member's type before assigning it and logs,
            // rather than throws, when this fails.
            if (value != null)
                this.SetMemberValue(memInfo, retObj, value);

           
            return retObj;

        }

        /// <summary>
        /// DB Helper反序列化时的回调方法
        /// </summary>
        /// <param name="Node"></param>
        /// <param name="objType"></param>
        /// <returns></returns>
        ///   
        public object Deserialize(NSDictionary Node, Type objType)
        {
            // Allocates the target, then fills it in place through the three-argument overload, so
            // both overloads share one member walk.
            object retObj = this.CreateObject(objType);
            this.Deserialize(Node, retObj, objType);
            return retObj;
        }


        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="Node"></param>
        /// <param name="obj"></param>
        public void Deserialize(NSDictionary Node, object obj)
        {
            // Uses the runtime type, so members declared on a derived class are filled even when
            // the caller holds a base-class reference.
            Deserialize(Node, obj, obj.GetType());
        }

        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="Node"></param>
        /// <param name="obj"></param>
        /// <param name="objType"></param>
        public void Deserialize(
            NSDictionary Node,
            object obj,
            Type objType)
        {
            // Fields are filled before properties. A property setter that reads a field therefore
            // sees the deserialized field value.
            FieldInfo[] fis = objType.GetFields(
                BindingFlags.Public
                | BindingFlags.Instance);

            PropertyInfo[] pis = objType.GetProperties(
                BindingFlags.Public
                | BindingFlags.Instance);

            // Both calls go to the private MemberInfo[] overload, which dispatches each member by
            // its type and its Xml attributes.
            this.Deserialize(Node, obj, fis);
            this.Deserialize(Node, obj, pis);

            // Call OnDeserialization method

            IDeserializationCallback callback = obj as IDeserializationCallback;
            // Runs only after both the field and property passes, so OnDeserialization sees every
            // member that was found in Node. The dictionary itself is passed as the sender
            // argument.
            if (callback != null)
            {
                callback.OnDeserialization(Node);
            }

        }


        /// <summary>
        /// Returns FieldType or PropertyType, and null for any other member kind. Every caller in
        /// this class passes only fields and properties.
        /// </summary>
        private Type GetMemberType(MemberInfo memberInfo)
        {
            FieldInfo fieldInfo = memberInfo as FieldInfo;
            if (fieldInfo != null)
                return fieldInfo.FieldType;
            else
            {
                PropertyInfo proInfo = memberInfo as PropertyInfo;
                if (proInfo != null)
                    return proInfo.PropertyType;
            }

            return null;
        }

        /// <summary>
        /// Dispatches each member to the array handler, an attribute-specific lookup, or the
        /// generic child-node handler.
        /// </summary>
        private void Deserialize(
            NSDictionary Node,
            object obj,
            MemberInfo[] memberInfos)
        {
            foreach (MemberInfo memberInfo in memberInfos)
            {

                Type childType = this.GetMemberType(memberInfo);
                // Array-typed members, byte[] included, go to DeserializeChildArrayNode before
                // attributes are read. XmlIgnore on an array member is therefore not consulted on
                // this path.
                if (childType.IsArray)
                {
                    this.DeserializeChildArrayNode(Node, obj, memberInfo, childType);
                }
                else
                {
                    // Reads inherited custom attributes. A member with none is looked up by its
                    // own name in DeserializeChildNode.
                    object[] attributes = memberInfo.GetCustomAttributes(true);
                    if (attributes.Length == 0)
                    {
                        this.DeserializeChildNode(Node, obj, memberInfo, childType);
                    }
                    else
                    {
                        // Only the first XmlAttribute, XmlElement, XmlText or XmlIgnore attribute
                        // found decides the handling. Other attributes, such as DefaultValue, are
                        // passed over, and if none of the four appears the member falls through to
                        // the generic child-node path.
                        bool isChildNode = true;
                        foreach (Attribute attr in attributes)
                        {
                            if (attr is XmlAttributeAttribute)
                            {

                                XmlAttributeAttribute attrInfo =
                                    (XmlAttributeAttribute)attr;
                                // The key is AttributeName, or the member name when AttributeName
                                // is empty. Example: [XmlAttribute("id")] on Id reads key "id".
                                string attrName = attrInfo.AttributeName;
                                if (string.IsNullOrEmpty(attrName))
                                {
                                    attrName = memberInfo.Name;
                                }
                                object node;
                                // TryGetValue matches the exact key, unlike GetChildNode's
                                // case-insensitive scan. A missing key leaves the member as
                                // constructed.
                                if (Node.TryGetValue(attrName, out node))
                                {
                                    // The raw value is passed on; SetMemberValue converts it, e.g.
                                    // a Base64 string into byte[] or a name into an enum.
                                    this.SetMemberValue(memberInfo, obj, node);
                                }
                                isChildNode = false;
                                break;

                            }
                            else if (attr is XmlElementAttribute)
                            {
                                XmlElementAttribute elementInfo = (XmlElementAttribute)attr;
                                string elementName = elementInfo.ElementName;
                                if (string.IsNullOrEmpty(elementName))
                                {
                                    elementName = memberInfo.Name;
                                }
                                object node;
                                // Nested dictionaries and arrays are turned into objects by
                                // DeserializeChildObject first. Scalars go straight to conversion
                                // in SetMemberValue.
                                if (Node.TryGetValue(elementName, out node))
                                {
                                    if (node is NSDictionary || node is NSArray)
                                        node = this.DeserializeChildObject(node, memberInfo, childType);
                                    this.SetMemberValue(memberInfo, obj, node);
                                }
                                isChildNode = false;
                                break;
                            }
                            else if (attr is XmlTextAttribute)
                            {
                                object node;
                                // XmlText members are keyed by the member name; the attribute
                                // carries no name.
                                if (Node.TryGetValue(memberInfo.Name, out node))
                                {
                                    this.SetMemberValue(memberInfo, obj, node);
                                }
                                isChildNode = false;
                                break;
                            }
                            else if (attr is XmlIgnoreAttribute)
                            {
                                // XmlIgnore leaves the member untouched.
                                isChildNode = false;
                                break;
                            }
                        }

                        if (isChildNode)
                        {
                            this.DeserializeChildNode(Node, obj, memberInfo, childType);
                        }
                    }
                }



            }
        }

        /// <summary>
        /// Scans the enum's public static fields for one whose XmlEnum name matches the text of
        /// value, ignoring case, and returns that enum member. Example: [XmlEnum("on")] Enabled
        /// with input "ON" returns Enabled. With no match the input comes back unchanged, so the
        /// caller can still parse it as a plain enum name. A null value throws at ToString.
        /// </summary>
        public object XmlValueToEnumValue(Type enumType, object value)
        {
            FieldInfo[] fieldInfos = enumType.GetFields(BindingFlags.GetField | BindingFlags.Public | BindingFlags.Static);
            foreach (var info in fieldInfos)
            {
                XmlEnumAttribute att = (XmlEnumAttribute)Attribute.GetCustomAttribute(info, typeof(XmlEnumAttribute), true);
                if (att != null && string.Compare(att.Name, value.ToString(), true) == 0)
                {
                    return enumType.InvokeMember(info.Name, BindingFlags.GetField, null, value, null);
                }
            }

            return value;

        }

        /// <summary>
        /// Converts a raw property-list value to memberType. The branches are tried in order:
        /// Base64 byte arrays, enums, non-primitive structs, then non-generic types. Generic types
        /// that are not structs, such as List&lt;T&gt;, are returned unchanged.
        /// </summary>
        private object GetMemberValue(Type memberType, object value)
        {
            // A string destined for byte[] is decoded as Base64. An invalid string throws
            // FormatException, which SetMemberValue catches and logs.
            if (value is string && memberType.IsArray && memberType == typeof(byte[]))
            {
                value = Convert.FromBase64String((string)value);
            }
            else if (memberType.IsEnum)
            {
                if (value is string)
                {
                    // Maps an XmlEnum name first, then parses by name, ignoring case. Example:
                    // "on" maps to Enabled, whose ToString "Enabled" is then parsed. Enum.Parse
                    // also accepts numeric text such as "2".
                    value = Enum.Parse(memberType, XmlValueToEnumValue(memberType, value).ToString(), true);
                }
                else
                {
                    // Numeric input goes through Int32. A value outside Int32 range throws
                    // OverflowException, which is caught and logged by SetMemberValue.
                    value = Enum.ToObject(memberType, Convert.ToInt32(value));
                }
            }
            else if (memberType.IsAnsiClass && memberType.IsValueType && !memberType.IsPrimitive)
            {
                // Looks for a TypeConverterAttribute on the struct type. Such structs are written
                // as text on serialization and parsed back here.
                object[] att = memberType.GetCustomAttributes(typeof(TypeConverterAttribute), true);
                if (att.Length > 0)
                {
                    if (memberType == typeof(System.Drawing.Size) && value is string)
                    {
                        // Size values written as "640;480" become "640,480" before reaching the
                        // converter, which parses with the invariant culture.
                        value = ((string)value).Replace(';', ',');
                    }
                    TypeConverterAttribute convertAtt = (TypeConverterAttribute)att[0];
                    // Type.GetType resolves the converter from the attribute's type name, and a
                    // new converter instance is created on each call.
                    TypeConverter customConvert = (TypeConverter)Activator.CreateInstance(Type.GetType(convertAtt.ConverterTypeName));
                    // Converts with the invariant culture, then coerces the result to memberType
                    // with Convert.ChangeType.
                    value = Convert.ChangeType(customConvert.ConvertFrom(null, CultureInfo.InvariantCulture, value), memberType);
                }
                else if (!memberType.IsInterface && memberType.IsGenericType
                    && memberType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))//普通Nullable<T>类型单独处理
                {
                    // For Nullable<T>, converts to T. Example: an int? member receiving a long 5
                    // gets Int32 5, which can be assigned to int?.
                    Type childType = memberType.GetGenericArguments()[0];//获取泛型参数
                    value = Convert.ChangeType(value, childType);
                }
                else
                {
                    // Other structs such as DateTime or decimal go through Convert.ChangeType. The
                    // value must implement IConvertible or already be of the target type.
                    value = Convert.ChangeType(value, memberType);
                }
            }
            else if (!memberType.IsGenericType)
            {
                // Primitives, strings and non-generic classes go through Convert.ChangeType. For a
                // class, a value that is not already of that type throws InvalidCastException,
                // caught upstream. A null value throws for value types and stays null for
                // reference types.
                value = Convert.ChangeType(value, memberType);
            }

            return value;
        }


        /// <summary>
        /// Converts the value, then assigns it to the field or property. Any exception from
        /// conversion or from the setter, including one from a read-only property, is written to
        /// Trace as "Type.Member error:" plus the message and then swallowed. The member keeps its
        /// previous value and the walk continues.
        /// </summary>
        private void SetMemberValue(MemberInfo memberInfo, object obj, object value)
        {

            FieldInfo fieldInfo = memberInfo as FieldInfo;
            if (fieldInfo != null)
            {

                try
                {
                    value = GetMemberValue(fieldInfo.FieldType, value);
                    fieldInfo.SetValue(obj, value);
                }

                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Deserialize {0}.{1} error:", obj.GetType().FullName, memberInfo.Name) + ex.Message);
                }

            }
            else
            {
                PropertyInfo propertyInfo =
                    memberInfo as PropertyInfo;
                if (propertyInfo != null)
                {
                    try
                    {
                        value = GetMemberValue(propertyInfo.PropertyType, value);
                        propertyInfo.SetValue(obj, value, null);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("Deserialize {0}.{1} error:", obj.GetType().FullName, memberInfo.Name) + ex.Message);

                    }
                }
            }


        }

        /// <summary>
        /// 处理Node中的Array Child Node
        /// </summary>
        /// <param name="Node"></param>
        /// <param name="obj"></param>
        /// <param name="memberInfo"></param>
        /// <param name="childType"></param>
        private void DeserializeChildArrayNode(
           NSDictionary Node,
           object obj,
           MemberInfo memberInfo,
           Type childType)
        {

            // Key priority: the XmlElement name, then the XmlArray name, then the member name.
            string elementName = string.Empty; //数组内的元素外层的名字

            XmlElementAttribute eleAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(
                memberInfo, typeof(XmlElementAttribute), true);

            XmlArrayAttribute arrayAttr;

            if (eleAttr != null)
            {
                elementName = eleAttr.ElementName;
            }
            else
            {

                arrayAttr = (XmlArrayAttribute)Attribute.GetCustomAttribute(
                    memberInfo, typeof(XmlArrayAttribute), true);
                if (arrayAttr !=null )
                {
                    elementName = arrayAttr.ElementName;

                }
            }
            if (string.IsNullOrEmpty(elementName))
            {
                elementName = memberInfo.Name;
            }

            // The lookup ignores case. A missing key leaves the array member untouched.
            object oChild = this.GetChildNode(Node, elementName);
            if (oChild == null)
                return;
            if (oChild is NSArray)
            {
                NSArray childEle = oChild as NSArray;
                // Clears the name so DeserializeArray resolves the item type from XmlArrayItem or
                // from the array's element type, instead of reusing the outer key.
                elementName = string.Empty;
                object value = DeserializeArray(childEle,memberInfo, childType, elementName);

                this.SetMemberValue(memberInfo, obj, value);
            }
            else if (oChild is string)
            {
                // A string stored for an array member is decoded as Base64 into byte[]. An invalid
                // string throws FormatException from here, because it is outside SetMemberValue's
                // try block. For array types other than byte[], the later conversion fails and is
                // logged.
                this.SetMemberValue(memberInfo, obj, Convert.FromBase64String((string)oChild));
            }
            else
            {
                // Other values, such as data already held as byte[], are handed over as they are.
                this.SetMemberValue(memberInfo, obj, oChild);
            }


        }

        /// <summary>
        /// Reads a non-array member. Its key is the XmlElement name or the member name; XmlArray is
        /// not consulted here.
        /// </summary>
        private void DeserializeChildNode(
             NSDictionary Node,
             object obj,
             MemberInfo memberInfo,
             Type childType)
        {

            string elementName = string.Empty; //数组内的元素外层的名字

            XmlElementAttribute eleAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(
                memberInfo, typeof(XmlElementAttribute), true);
          
            if (eleAttr != null)
            {
                elementName = eleAttr.ElementName;
            }

            if (string.IsNullOrEmpty(elementName))
            {
                elementName = memberInfo.Name;

            }
            
            // A missing key, or a null stored value, leaves the member unchanged because none of
            // the branches below matches.
            object oChild = this.GetChildNode(Node, elementName);
            NSDictionary childEle = oChild as NSDictionary;
            if (childEle != null)
            {

                // Nested dictionaries become child objects of the member's declared type.
                object value = this.DeserializeChildObject(childEle, memberInfo, childType);
                this.SetMemberValue(memberInfo, obj, value);
            }
            else if (oChild is NSArray)
            {
                // Nested arrays are built into collections by DeserializeChildObject when the
                // member type implements IEnumerable.
                object value = this.DeserializeChildObject(oChild, memberInfo, childType);
                this.SetMemberValue(memberInfo, obj, value);
            }
            else if (oChild != null)
            {
                // Scalars such as strings and numbers are converted by SetMemberValue.
                this.SetMemberValue(memberInfo, obj, oChild);
            }
        }

        /// <summary>
        /// Builds a child value from a dictionary, an array or a scalar. The branches are tried in
        /// order: nested types, enums, value types, strings, enumerables, other classes.
        /// </summary>
        private object DeserializeChildObject(object childEle,
             MemberInfo memberInfo,
             Type childType)
        {
            object value = null;
            // Nested types are checked first and always read as dictionaries through a direct
            // cast, so for them childEle has to be an NSDictionary.
            if (childType.IsNested)
            {
                value = this.Deserialize((NSDictionary)childEle, childType);
            }
            else if (childType.IsEnum)
            {

                // Enum text goes through the XmlEnum mapping. An unmatched string comes back
                // unchanged and is parsed later in SetMemberValue.
                value = this.XmlValueToEnumValue(childType, childEle.ToString());
            }
            else if (childType.IsValueType)
            {
                // Value types are returned unchanged, and SetMemberValue then converts them.
                value = childEle;
            }
            else if (childType.IsPrimitive || childType == typeof(string))
            {
                // Strings are likewise passed through unchanged.
                value = childEle;
            }
            else if (this.HasInterface(childType, typeof(IEnumerable)))
            {
                // Collection types are cast to NSArray, so childEle must be an array here. String
                // is IEnumerable too, but strings are already handled by the branch above.
                value = this.DeserializeEnumerable((NSArray)childEle, memberInfo, childType);
            }
            else
            {
                // Any other class needs a dictionary. Anything else yields null, which
                // SetMemberValue assigns as null to a reference-typed member.
                NSDictionary nschildEle = childEle as NSDictionary;
                if (nschildEle != null)
                {
                    value = this.Deserialize(nschildEle, childType);
                }
            }
            return value;
        }


        /// <summary>
        /// Builds one array element; DeserializeArray calls this only for dictionary items. Enums
        /// go through the XmlEnum mapping, and non-nested value types are returned unchanged.
        /// Everything else is deserialized from the dictionary into a new instance of childType,
        /// including nested structs.
        /// </summary>
        private object DeserializeArrayItem(object childNode, Type childType)
        {
            object value = null;
            if (childType.IsEnum)
            {

                value = this.XmlValueToEnumValue(childType, childNode);

            }
            else if (!childType.IsNested && childType.IsValueType)
            {
                value = childNode;
            }
            else if (childType.IsPrimitive || childType == typeof(string))
            {
                value = childNode;
            }
            else
            {

                NSDictionary childDic = childNode as NSDictionary;

                if( childDic != null)
                    value = this.Deserialize(childDic, childType);
            }
            return value;
        }

        /// <summary>
        /// Returns the first entry whose key matches eleName ignoring case and whose value is a
        /// dictionary. A matching key that holds a non-dictionary value is passed over, and the
        /// scan continues.
        /// </summary>
        private NSDictionary GetChildElement(NSDictionary Node, string eleName)
        {
            NSDictionary childEle;
            foreach (var item in Node)
            {
                childEle = item.Value as NSDictionary;
                if (childEle != null && string.Compare(item.Key, eleName, true) == 0)
                {
                    return childEle;
                }

            }
            return null;
        }

        /// <summary>
        /// Linear scan with a case-insensitive key comparison; "Name" finds "NAME". When several
        /// keys differ only in case, the first one in the dictionary's enumeration order wins.
        /// Returns null when nothing matches.
        /// </summary>
        private object GetChildNode(NSDictionary Node, string eleName)
        {
            foreach (var item in Node)
            {
                if (string.Compare(item.Key, eleName, true) == 0)
                {
                    return item.Value;
                }

            }
            return null;
        }

        /// <summary>
        /// Tests for exact equality with intf among all implemented interfaces. Any type
        /// implementing IEnumerable&lt;T&gt; also implements IEnumerable, so generic collections
        /// pass this check for IEnumerable.
        /// </summary>
        private bool HasInterface(Type type, Type intf)
        {
            Type[] intfAry = type.GetInterfaces();
            foreach (Type childIntf in intfAry)
            {
                if (childIntf == intf) return true;
            }
            return false;

        }


        private object DeserializeArray(
            NSArray Node,
            MemberInfo memberInfo,
            Type childType,
            string elementName)
        {
            // childType must be an array type; a non-array type yields a null element type.
            System.Type elementChildType = childType.GetElementType();
            if (string.IsNullOrEmpty(elementName))
            {
                XmlArrayItemAttribute itemArrt = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(
                         memberInfo, typeof(XmlArrayItemAttribute), true);

                if (itemArrt != null)
                {
                    elementName = itemArrt.ElementName;
                    // XmlArrayItem.Type overrides the element type only when the caller passed no
                    // name.
                    if (itemArrt.Type != null)
                    {
                        elementChildType = itemArrt.Type;
                    }
                }
                else
                {
                    elementName = elementChildType.Name;
                }
            }

            // Items are collected untyped, then copied into a typed array by
            // ToArray(elementChildType). Each item must be assignable to that type, or ToArray
            // throws InvalidCastException. An empty NSArray yields an empty typed array.
            ArrayList arrayList = new ArrayList();

            foreach (var childNode in Node)
            {
                NSDictionary subDict = childNode as NSDictionary;
                if( subDict != null )
                {
                    // Dictionary items become objects of the element type.
                    object value = this.DeserializeArrayItem(subDict, elementChildType);
                    arrayList.Add(value);
                }
                else
                {
                    // Scalars are converted to the element type. Example: NSArray [1, 2L] for an
                    // int[] member gives Int32 1 and 2, and so int[] {1, 2}.
                    object value = this.GetMemberValue(elementChildType, childNode);
                        arrayList.Add(value);
                }

            }
            return arrayList.ToArray(elementChildType);
        }



        /// <summary>
        /// Fills a new collection of childType, which needs a public parameterless constructor.
        /// With XmlArrayItem.Type and a public Add(object), each dictionary item is deserialized as
        /// that type and added through reflection. Otherwise an IList with an int indexer is filled
        /// with items typed by the indexer's return type. If neither applies, the collection is
        /// returned empty.
        /// </summary>
        private object DeserializeEnumerable(NSArray Node,
            MemberInfo memberInfo, Type childType)
        {
            object retObj = this.CreateObject(childType);
            IEnumerable en = (IEnumerable)retObj;
            MethodInfo methodInfo = childType.GetMethod("Add", new Type[] { typeof(object) });


            XmlArrayItemAttribute itemArrt = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(
                    memberInfo, typeof(XmlArrayItemAttribute), true);

            // All three conditions are required. A list lacking Add(object), such as List<T>, uses
            // the IList path below even when XmlArrayItem names a type.
            if (itemArrt != null && itemArrt.Type != null && methodInfo != null)
            {
                string elementName = itemArrt.ElementName;

                Type childItemType = itemArrt.Type;


                foreach (var childEle in Node)
                {
                    if (string.IsNullOrEmpty(elementName))
                    {
                        XmlRootAttribute rootAttr = (XmlRootAttribute)Attribute.GetCustomAttribute(
                                childItemType, typeof(XmlRootAttribute), true);
                        if (rootAttr != null)
                        {
                            elementName = rootAttr.ElementName;
                        }
                    }

                    // In this branch only dictionary items are added; scalar items are skipped.
                    if (childEle is NSDictionary)
                    {
                        NSDictionary childDict = (NSDictionary)childEle;

                        object value = Deserialize(childDict, childItemType);
                        methodInfo.Invoke(en, new object[] { value });
                    }
                }
            }
            else
            {
                //list 区分制作分元件
                IList list = en as IList;
                // The return type of the int indexer gives the item type. Example: List<int> has
                // int this[int], so items become Int32, while ArrayList's indexer returns object.
                PropertyInfo itemProperty = childType.GetProperty("Item", new Type[] { typeof(Int32) });
                if (list != null && itemProperty != null)
                {
                    Type itemPropertyType = itemProperty.PropertyType;

                    foreach (var item in Node)
                    {
                        if (item is NSDictionary)
                        {
                            NSDictionary dicItem = (NSDictionary)item;

                            // Dictionary items become new instances of the indexer's type.
                            object value = Deserialize(dicItem, itemPropertyType);
                            list.Add(value);
                        }
                        else
                        {
                            // Value-type scalars are converted, e.g. 2L becomes Int32 2 for a
                            // List<int>. Reference-type items such as strings are added as they
                            // are.
                            list.Add(itemPropertyType.IsValueType ? this.GetMemberValue(itemPropertyType, item) : item);
                        }
                    }
                }
            }
            return en;
        }

        /// <summary>
        /// Shared by every path that allocates a target or a collection.
        /// </summary>
        private object CreateObject(Type objType)
        {
            return Activator.CreateInstance(objType);
        }


        #region Seriliazer

        /// <summary>
        /// Writes one member under its resolved name. A value equal to its DefaultValueAttribute is
        /// omitted entirely.
        /// </summary>
        private void SerializeChildNode(
             NSDictionary Node,
             object obj,
             MemberInfo memberInfo,
             object childObj)
        {

            Type childType = childObj.GetType();
            if (this.IsDefaultValue(memberInfo, childType, childObj))
            {
                return;
            }

            // Name priority: the XmlElement name, then the XmlArray name, then the member name,
            // the same order the array reader uses.
            string elementName = string.Empty;
            //附件TagName
            XmlElementAttribute eleAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(
                memberInfo, typeof(XmlElementAttribute), true);

            if (eleAttr != null)
            {
                elementName = eleAttr.ElementName;
            }
            else
            {
                XmlArrayAttribute arrayAttr = (XmlArrayAttribute)Attribute.GetCustomAttribute(
                    memberInfo, typeof(XmlArrayAttribute), true);
                if (arrayAttr !=null )
                    elementName = arrayAttr.ElementName;
            }

            if (string.IsNullOrEmpty(elementName))
            {
                elementName = memberInfo.Name;
            }

            // SerializeArray is used only for arrays whose member carries XmlElement; byte[] is
            // excluded. Other arrays go to SerializeObject, which writes them as one NSArray under
            // the name.
            if (childType.IsArray && eleAttr != null && !(childObj is byte[]))
            {
                // Array
                this.SerializeArray(Node, memberInfo, (Array)childObj, elementName);
            }
            else
            {
                // not Array
                SerializeObject(Node, memberInfo, elementName, childType, childObj);
            }

        }


        /// <summary>
        /// Writes a value under elementName. byte[] is stored raw. Containers become a nested
        /// NSArray or NSDictionary, and scalars are stored directly or as text.
        /// </summary>
        private void SerializeObject(
            NSDictionary Node,
            MemberInfo memberInfo,
            string elementName,
            Type childType,
            object childObj)
        {
            if (childObj is byte[])
            {
                Node.Add(elementName, childObj);
                return;
            }

            // Nested non-enum types and all non-string reference types become containers. Example:
            // a public nested struct becomes a dictionary of its members, while DateTime is a
            // scalar.
            if ((childType.IsNested && !childType.IsEnum) || !(childType.IsPrimitive || childObj is string || childType.IsValueType))
            {
                // IEnumerable values become an NSArray; any other object becomes a dictionary
                // filled through the public Serialize.
                if (childObj is IEnumerable)
                {
                    NSArray childEle = new NSArray();
                    Node.Add(elementName, childEle);
                    this.SerializeEnumerable(
                        childEle,
                        memberInfo,
                        (IEnumerable)childObj);
                }
                else
                {
                    NSDictionary childEle = new NSDictionary();
                    Node.Add(elementName, childEle);
                    this.Serialize(childEle, childObj);
                }

            }
            else
            {
                if (childType.IsEnum)
                {
                    // Enums are written by name. Example: Mode.Fast without XmlEnum arrives
                    // unchanged and is written as "Fast". With [XmlEnum("f")], GetMemberValue has
                    // already turned it into the string "f".
                    Node.Add(elementName, childObj.ToString());
                }
                else if (childObj is IEnumerable && childType.IsValueType)
                {
                    NSArray childEle = new NSArray();
                    Node.Add(elementName, childEle);
                    this.SerializeEnumerable(
                        childEle,
                        memberInfo,
                        (IEnumerable)childObj);
                }
                else if (childType.IsAnsiClass && childType.IsValueType && !childType.IsPrimitive)
                {
                    // Structs with a TypeConverter are stored as invariant-culture text, the form
                    // GetMemberValue(Type, object) parses back.
                    object[] att = childType.GetCustomAttributes(typeof(TypeConverterAttribute), true);
                    if (att.Length > 0)
                    {
                        TypeConverterAttribute convertAtt = (TypeConverterAttribute)att[0];
                        TypeConverter customConvert = (TypeConverter)Activator.CreateInstance(Type.GetType(convertAtt.ConverterTypeName));
                        Node.Add(elementName, customConvert.ConvertToString(null, CultureInfo.InvariantCulture, childObj));
                    }
                    else
                        Node.Add(elementName, childObj);
                }
                else
                {
                    // Primitives, strings and other scalars are stored as their .NET values.
                    Node.Add(elementName, childObj);
                }
            }

        }


        /// <summary>
        /// 序列化数组
        /// </summary>
        /// <param name="Node"></param>
        /// <param name="array"></param>
        /// <param name="elementName"></param>
        private void SerializeArray(
             NSDictionary Node,
           MemberInfo memberInfo,
           Array array,
           string elementName)
        {

            // The element type, not the array type, is later passed to SerializeObject as
            // childType and drives its branch choice.
            System.Type elementChildType = array.GetType().GetElementType();

            if (string.IsNullOrEmpty(elementName))
            {
                XmlArrayItemAttribute itemArrt = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(
                         memberInfo, typeof(XmlArrayItemAttribute), true);

                if (itemArrt != null)
                {
                    elementName = itemArrt.ElementName;
                    if (itemArrt.Type != null)
                    {
                        elementChildType = itemArrt.Type;
                    }
                }
                else
                {
                    elementName = elementChildType.Name;
                }
            }

            // When the array type reports IsSerializable, the whole array goes to SerializeObject
            // once. For example, int[] has the value-type element int and is IEnumerable, so it is
            // written as one NSArray of ints.
            if (array.GetType().IsSerializable)
            {
                this.SerializeObject(Node, memberInfo, elementName, elementChildType, array);//把数组直接序列化
                return;

            }

            // Otherwise each element is written separately under the same elementName.
            foreach (object childObj in array)
            {
                this.SerializeObject(Node, memberInfo, elementName, elementChildType, childObj);


            }
        }

        /// <summary>
        /// Appends each item of the enumerable to the NSArray. Class instances other than strings
        /// become nested dictionaries through the public Serialize, so their ISerializationCallback
        /// runs. Value types, enums and strings are appended unchanged. A null item makes
        /// childObj.GetType() throw.
        /// </summary>
        private void SerializeEnumerable(
           NSArray Node,
           MemberInfo memberInfo,
           IEnumerable enumerable)
        {
            string elementName = string.Empty;

            XmlArrayItemAttribute itemArrt = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(
                    memberInfo, typeof(XmlArrayItemAttribute), true);

            if (itemArrt != null)
            {
                elementName = itemArrt.ElementName;


            }

            foreach (object childObj in enumerable)
            {
                Type childType = childObj.GetType();

                if (string.IsNullOrEmpty(elementName))
                {
                    XmlRootAttribute rootAttr = (XmlRootAttribute)Attribute.GetCustomAttribute(
                            childType, typeof(XmlRootAttribute), true);
                    if (rootAttr != null)
                    {
                        elementName = rootAttr.ElementName;
                    }
                }
                if (string.IsNullOrEmpty(elementName))
                {
                    elementName = childType.Name;

                }

                if (childType.IsClass && !childType.IsPrimitive && !(childObj is string))
                {

                    NSDictionary childEle = new NSDictionary();
                    Node.Add(childEle);
                    this.Serialize(childEle, childObj);
                }
                else
                {
                    Node.Add(childObj);
                }

            }
        }


        /// <summary>
        /// Compares the value with DefaultValueAttribute after converting the default to the
        /// value's runtime type. Example: [DefaultValue(0)] on a long member holding 0L converts 0
        /// to 0L, which matches, so the member is omitted. Without the conversion, the int 0 and
        /// the long 0L would not be equal. With no attribute the result is false and the member is
        /// written.
        /// </summary>
        private bool IsDefaultValue(MemberInfo memberInfo, Type childType, object childObj)
        {
            DefaultValueAttribute defaultAtt = (DefaultValueAttribute)Attribute.GetCustomAttribute(
                memberInfo, typeof(DefaultValueAttribute), true);

            if (defaultAtt != null)
            {
                try
                {
                    // A null default for a value type, or a failed conversion, falls back to
                    // comparing directly with the attribute value.
                    if (!childType.IsValueType || defaultAtt.Value != null)
                    {
                        object value = Convert.ChangeType(defaultAtt.Value, childType);
                        return Object.Equals(childObj, value);
                    }
                }
                catch (Exception)
                {
                }

                return Object.Equals(childObj, defaultAtt.Value);
            }
            return false;
        }


        /// <summary>
        /// Writes the given members of obj into Node. Members whose read value is null are skipped,
        /// including those whose getter threw, since GetMemberValue returns null after logging.
        /// </summary>
        private void Serialize(
            NSDictionary Node,
            object obj,
            MemberInfo[] memberInfos)
        {
            foreach (MemberInfo memberInfo in memberInfos)
            {
                object childObj = this.GetMemberValue(memberInfo, obj);

                //如果为空，直接跳过不序列化
                if (childObj == null) continue;

                Type childType = childObj.GetType();
                bool isByte = childObj is byte[];

                // Arrays other than byte[] go straight to SerializeChildNode without their
                // attributes being read, so XmlIgnore is not consulted for them on this path.
                if (childType.IsArray && !(childObj is string) && !isByte)
                {
                    SerializeChildNode(Node, obj, memberInfo, childObj);
                }
                else
                {
                    // Members without custom attributes use the generic child-node path and their
                    // own name.
                    object[] attributes = memberInfo.GetCustomAttributes(true);


                    if (attributes.Length == 0)
                    {
                        SerializeChildNode(Node, obj, memberInfo, childObj);
                    }
                    else
                    {
                        // As in deserialization, the first of the four recognized Xml attributes
                        // decides the handling, and others are passed over.
                        bool isChildNode = true;
                        foreach (Attribute attr in attributes)
                        {
                            if (attr is XmlAttributeAttribute)
                            {

                                XmlAttributeAttribute attrInfo = (XmlAttributeAttribute)attr;
                                string attrName = attrInfo.AttributeName;
                                if (string.IsNullOrEmpty(attrName))
                                {
                                    attrName = memberInfo.Name;
                                }
                                // XmlAttribute values are stored raw through the indexer, which
                                // fills the key, unless they equal their default.
                                if (!IsDefaultValue(memberInfo, childType, childObj))
                                {
                                    Node[attrName] = childObj;
                                }

                                isChildNode = false;
                                break;
                            }
                            else if (attr is XmlElementAttribute)
                            {
                                XmlElementAttribute elementInfo = (XmlElementAttribute)attr;
                                string elementName = elementInfo.ElementName;
                                if (string.IsNullOrEmpty(elementName))
                                {
                                    elementName = memberInfo.Name;
                                }
                                // XmlElement members go to SerializeObject directly, under the
                                // attribute's name or the member name, after the default check.
                                if (!IsDefaultValue(memberInfo, childType, childObj))
                                {
                                    this.SerializeObject(Node, memberInfo, elementName, childType, childObj);
                                }
                                isChildNode = false;
                                break;
                            }
                            else if (attr is XmlTextAttribute)
                            {
                                // XmlText values are stored raw under the member name, without a
                                // default check.
                                Node[memberInfo.Name] = childObj;

                                isChildNode = false;
                                break;
                            }
                            else if (attr is XmlIgnoreAttribute)
                            {
                                isChildNode = false;
                                break;
                            }
                        }

                        // Reached when the attributes include none of the four recognized kinds.
                        if (isChildNode)
                        {
                            SerializeChildNode(Node, obj, memberInfo, childObj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new dictionary to Node under the XmlRoot name, or else the type name (e.g.
        /// "Config" for class Config), fills it from obj, and returns it.
        /// </summary>
        public NSDictionary SerializeToNewChild(NSDictionary Node, object obj)
        {

            // Get Xml Root Element Name

            string elementName = string.Empty;
            XmlRootAttribute rootAttr = (XmlRootAttribute)Attribute.GetCustomAttribute(
                obj.GetType(), typeof(XmlRootAttribute), true);
            if (rootAttr != null)
            {
                elementName = rootAttr.ElementName;
            }
            else
            {
                elementName = obj.GetType().Name;

            }

            NSDictionary child = new NSDictionary();
            Node.Add(elementName, child); //新建个child手点并父结点
            this.Serialize(child, obj);
            return child;
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="Node"></param>
        public void Serialize(NSDictionary Node, object obj)
        {
            // Uses the runtime type, so members declared on derived classes are written too.
            Type objType = obj.GetType();

            this.Serialize(Node, objType, obj);
        }

        public void Serialize(
            NSDictionary Node,
            Type objType,
            object obj)
        {
            // The callback runs before any member is written, with the target dictionary. Nested
            // objects reach this overload through the public Serialize as well, so their callbacks
            // also run.
            ISerializationCallback ser = obj as ISerializationCallback;
            if (ser != null)
            {
                ser.OnSerialization(Node);
            }

            // Fields are written before properties, matching the deserialization order.
            FieldInfo[] fis = objType.GetFields(
                BindingFlags.Public
                | BindingFlags.Instance);

            PropertyInfo[] pis = objType.GetProperties(
                BindingFlags.Public
                | BindingFlags.Instance);


            //Serialize fields
            this.Serialize(Node, obj, fis);

            //Serialize properties
            this.Serialize(Node, obj, pis);
        }


        /// <summary>
        /// Reverse of XmlValueToEnumValue: finds the enum field whose value equals value and
        /// returns its XmlEnum name. Example: [XmlEnum("f")] Fast gives "f". A matching field
        /// without XmlEnum, or a value matching no field (such as a combination of flags), returns
        /// value unchanged.
        /// </summary>
        public object GetEnumValue(Type enumType, object value)
        {
            FieldInfo[] fieldInfos = enumType.GetFields(BindingFlags.GetField | BindingFlags.Public | BindingFlags.Static);
            foreach (var info in fieldInfos)
            {
                object fieldValue = enumType.InvokeMember(info.Name, BindingFlags.GetField, null, value, null);
                if (fieldValue.Equals(value))
                {
                    XmlEnumAttribute att = (XmlEnumAttribute)Attribute.GetCustomAttribute(info, typeof(XmlEnumAttribute), true);
                    if (att != null)
                        return att.Name;
                    else
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Reads a member for serialization. Enums are mapped to their XmlEnum text, while
        /// generic-typed values and byte[] are returned unchanged. Any exception, such as from a
        /// throwing getter or a null obj, is logged to Trace, and null is returned, so the caller
        /// skips the member.
        /// </summary>
        private object GetMemberValue(MemberInfo memberInfo, object obj)
        {

            FieldInfo fieldInfo = memberInfo as FieldInfo;
            if (fieldInfo != null)
            {

                try
                {
                    
                    object value = fieldInfo.GetValue(obj);
                    if (fieldInfo.FieldType.IsEnum)
                        return GetEnumValue(fieldInfo.FieldType, value);
                    else if (fieldInfo.FieldType.IsGenericType)
                        return value;
                    else if (value is byte[])
                        return value;
                    else
                        return fieldInfo.FieldType.IsInterface ? Convert.ChangeType(value, fieldInfo.FieldType) : value;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);

                }
            }
            else
            {
                PropertyInfo propertyInfo = memberInfo as PropertyInfo;
                if (propertyInfo != null)
                {
                    try
                    {
                        object value = propertyInfo.GetValue(obj, null);
                        if (propertyInfo.PropertyType.IsEnum)
                            return GetEnumValue(propertyInfo.PropertyType, value);
                        else if (propertyInfo.PropertyType.IsGenericType)
                            return value;
                        else if (value is byte[])
                            return value;
                        else
                            return propertyInfo.PropertyType.IsInterface ? Convert.ChangeType(value, propertyInfo.PropertyType) : value;

                    }catch(Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes changed members into the child dictionary keyed by the XmlRoot name or
        /// objType.Name. An existing entry under that key is reused and cast to NSDictionary, so it
        /// must be a dictionary; otherwise a new one is added.
        /// </summary>
        public void SerializeToNewChild(NSDictionary Node, Type objType, object newObj, object oldObj)
        {
            string elementName = string.Empty;
            XmlRootAttribute rootAttr = (XmlRootAttribute)Attribute.GetCustomAttribute(
                objType, typeof(XmlRootAttribute), true);
            if (rootAttr != null)            {                elementName = rootAttr.ElementName;            }            else            {                elementName = objType.Name;            }
            object child;
            if (!Node.TryGetValue(elementName,out child)){
                child = new NSDictionary();
                Node.Add(elementName, child);
            }
            this.Serialize((NSDictionary)child, objType, newObj, oldObj);
        }

        /// <summary>
        /// Same field-then-property order as full serialization, but ISerializationCallback is not
        /// invoked on this path.
        /// </summary>
        public void Serialize(
            NSDictionary Node,
            Type objType,
            object newObj, object oldObj)
        {
            FieldInfo[] fis = objType.GetFields(
                BindingFlags.Public
                | BindingFlags.Instance);

            PropertyInfo[] pis = objType.GetProperties(
                BindingFlags.Public
                | BindingFlags.Instance);


            //Serialize fields
            this.Serialize(Node, newObj, oldObj, fis);
            //Serialize properties
            this.Serialize(Node, newObj, oldObj, pis);
        }
        /// <summary>
        /// Writes only the members of newObj whose values differ from those in oldObj. If oldObj is
        /// null, each member read from it yields null after logging, so every non-null member of
        /// newObj is written.
        /// </summary>
        private void Serialize(
            NSDictionary Node,
            object newObj, object oldObj,
            MemberInfo[] memberInfos)
        {
            foreach (MemberInfo memberInfo in memberInfos)
            {
                object newChildObj = this.GetMemberValue(memberInfo, newObj);
                object oldChildObj = this.GetMemberValue(memberInfo, oldObj);

                //如果为空，直接跳过不序列化
                if (newChildObj == null) continue;
                // Arrays compare by reference, so a new array instance counts as changed even when
                // its contents match.
                if (!IsSameValue(memberInfo,newChildObj, oldChildObj))
                {
                    Type childType = newChildObj.GetType();
                    // Arrays go to the diff SerializeChildNode, which writes the whole array
                    // rather than the changed elements.
                    if (childType.IsArray)
                    {
                        SerializeChildNode(Node, newObj, memberInfo, newChildObj, oldChildObj);
                    }
                    else
                    {
                        object[] attributes = memberInfo.GetCustomAttributes(true);

                        if (attributes.Length == 0)
                        {
                            SerializeChildNode(Node, newObj, memberInfo, newChildObj, oldChildObj);
                        }
                        else
                        {
                            // This loop has no XmlElement case. Such members fall through to
                            // SerializeChildNode, which applies the XmlElement name itself.
                            bool isChildNode = true;
                            foreach (Attribute attr in attributes)
                            {
                                if (attr is XmlAttributeAttribute)
                                {
                                    XmlAttributeAttribute attrInfo = (XmlAttributeAttribute)attr;
                                    string attrName = attrInfo.AttributeName;
                                    if (string.IsNullOrEmpty(attrName))
                                    {
                                        attrName = memberInfo.Name;
                                    }
                                    // Attribute values that differ from the old value are still
                                    // omitted when they equal their DefaultValue.
                                    if (!IsDefaultValue(memberInfo, childType, newChildObj))
                                    {
                                        Node[attrName] = newChildObj;
                                    }

                                    isChildNode = false;
                                    break;
                                }
                                else if (attr is XmlTextAttribute)
                                {
                                    Node[memberInfo.Name] = newChildObj;

                                    isChildNode = false;
                                    break;
                                }
                                else if (attr is XmlIgnoreAttribute)
                                {
                                    isChildNode = false;
                                    break;
                                }
                            }

                            if (isChildNode && !IsSameValue(memberInfo,newChildObj, oldChildObj))
                            {
                                SerializeChildNode(Node, newObj, memberInfo, newChildObj, oldChildObj);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Members whose XmlKeyAttribute has Key set to true always count as changed, so they
        /// appear in every diff. For other members, reference equality or Equals decides. Example:
        /// boxed 5 against boxed 5 is equal, so the member is skipped. Two nulls are equal, and a
        /// new null against an old value calls the old value's Equals.
        /// </summary>
        private bool IsSameValue(MemberInfo memberInfo, object newChildObj, object oldChildObj)
        {
            XmlKeyAttribute keyAttr = (XmlKeyAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlKeyAttribute), true);
            bool isKey = keyAttr != null && keyAttr.Key;
            if (!isKey)
            {
                if (newChildObj == oldChildObj)
                    return true;
                else if (newChildObj != null)
                    return newChildObj.Equals(oldChildObj);
                else if (oldChildObj != null)
                    return oldChildObj.Equals(newChildObj);
            }
            return false;
        }
        /// <summary>
        /// Diff counterpart of the other SerializeChildNode. It skips unchanged values instead of
        /// default values and resolves the name in the same order: XmlElement, then XmlArray, then
        /// the member name.
        /// </summary>
        private void SerializeChildNode(
             NSDictionary Node,
             object obj,
             MemberInfo memberInfo,
             object newChildObj,
             object oldChildObj)
        {

            Type childType = newChildObj.GetType();

            if (IsSameValue(memberInfo, newChildObj, oldChildObj))
            {
                return;
            }

            string elementName = string.Empty;
            //附件TagName
            XmlElementAttribute eleAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(
                memberInfo, typeof(XmlElementAttribute), true);

            if (eleAttr != null)
            {
                elementName = eleAttr.ElementName;
            }
            else
            {
                XmlArrayAttribute arrayAttr = (XmlArrayAttribute)Attribute.GetCustomAttribute(
                    memberInfo, typeof(XmlArrayAttribute), true);
                if (arrayAttr != null)
                    elementName = arrayAttr.ElementName;
            }

            if (string.IsNullOrEmpty(elementName))
            {
                elementName = memberInfo.Name;
            }

            // Arrays with XmlElement are written in full by SerializeArray. Other values go to the
            // diff SerializeObject with both the new and the old value.
            if (childType.IsArray && eleAttr != null)
            {
                // Array
                this.SerializeArray(Node, memberInfo, (Array)newChildObj, elementName);
            }
            else
            {
                // not Array
                SerializeObject(Node, elementName, memberInfo, childType, newChildObj, oldChildObj);
            }

        }


        /// <summary>
        /// Diff version of SerializeObject. Enumerables are written in full through
        /// SerializeEnumerable. Other containers become a nested dictionary holding only the
        /// members that differ from oldChildObj. Enums are written by name and other scalars raw,
        /// with no byte[] or TypeConverter handling.
        /// </summary>
        private void SerializeObject(
            NSDictionary Node,
            string elementName,
            MemberInfo memberInfo,
            Type childType,
            object newChildObj,
            object oldChildObj)
        {

            if ((childType.IsNested && !childType.IsEnum) || !(childType.IsPrimitive || childType == typeof(string) || childType.IsValueType))
            {
                if (newChildObj is IEnumerable)
                {
                    NSArray childEle = new NSArray();
                    Node.Add(elementName, childEle);
                    this.SerializeEnumerable(
                        childEle,
                        memberInfo,
                        (IEnumerable)newChildObj);
                }
                else
                {
                    NSDictionary childEle = new NSDictionary();
                    Node.Add(elementName, childEle);
                    // Recurses with the runtime type of the new value. Old members are read
                    // through that same type's fields and properties.
                    this.SerializeObject(childEle, memberInfo, childType, newChildObj, oldChildObj);
                }
            }
            else
            {
                if (childType.IsEnum)
                {
                    Node.Add(elementName, newChildObj.ToString());
                }
                else
                {
                    Node.Add(elementName, newChildObj);
                }
            }
        }




        private void SerializeObject(
            NSDictionary childEle,
            MemberInfo memberInfo,
            Type childType,
            object newChildObj,
            object oldChildObj)
        {
            // Delegates to the public diff Serialize; memberInfo is not needed at this level.
            this.Serialize(childEle, childType, newChildObj, oldChildObj);
        }

        /// <summary>
        /// Serializes both objects in full, each with its own callbacks and default skipping, then
        /// compares the top-level entries. Example: old {A=1, B=2} and new {A=1, B=3, C=4} give
        /// {B=3, C=4}. Keys present only in the old object are not reported.
        /// </summary>
        public NSDictionary GetChanges(object oldObj, object newObj)
        {

            NSDictionary oldDict = new NSDictionary();
            this.Serialize(oldDict, oldObj);
            NSDictionary newDict = new NSDictionary();
            this.Serialize(newDict, newObj);
            return this.CompareDict(oldDict, newDict);
        }

        private NSDictionary CompareDict(NSDictionary olddict, NSDictionary newDict)
        {
            NSDictionary diffs = new NSDictionary();
            foreach (var item in newDict)
            {
                // oldValue comes from the old dictionary for the same key, and the new entry is
                // copied when Object.Equals finds the two differ. Nested dictionaries and arrays
                // are compared by whatever Equals their types provide.
                object oldValue = olddict.TryGetValue(item.Key, null);
                if (!Object.Equals(item.Value, oldValue))
                {
                    diffs.Add(item.Key,item.Value);
                }
            }
            return diffs;
        }
        #endregion



    }
}

/*
 * Copies data between plain objects and rows of a DataTable by matching the type's public instance
 * fields and properties to columns. The constructor builds the member-to-column map once, and
 * every later Deserialize and Serialize call walks only that map. Reading a row converts each
 * non-null cell to the member's type, then notifies the object if it implements
 * IDeserializationCallback. Writing can append plain rows or rows with a chosen Added, Modified or
 * Deleted state, so the table can carry change tracking.
 */
namespace ZALRELIN.Serialization
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Data;
   using System.Diagnostics;
   using System.Reflection;
   using System.Runtime.Serialization;
   using System.Text;
   using System.Xml.Serialization;
   using ZALRELIN.Device;

   /// <summary>
   /// POCO and DataTable serializer
   /// </summary>
   public sealed class DataSerializer
   {
      private readonly DataTable table;
      private readonly Type objType;
      private readonly FieldInfo[] fieldInfos;
      private readonly PropertyInfo[] propInfos;

      /// <summary>
      /// Maps each serialized member to its column. Only members whose column already exists in the
      /// table are added. Members that have no column are neither read nor written.
      /// </summary>
      private readonly Dictionary<MemberInfo, DataColumn> columns = new Dictionary<MemberInfo, DataColumn>();

      /// <summary>
      /// Builds the column map from the public instance fields first and then the properties. The
      /// table's columns are not changed, so the table must already hold the wanted columns.
      /// </summary>
      public DataSerializer(Type objType, DataTable table)
      {
         this.table = table;
         this.objType = objType;
         FieldInfo[] fieldInfos = objType.GetFields(BindingFlags.Instance | BindingFlags.Public);
         PropertyInfo[] propInfos = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
         AddExistColumns(table, fieldInfos);
         AddExistColumns(table, propInfos);
      }

      /// <summary>
      /// Creates each object through objType's public parameterless constructor and casts it to T.
      /// The list keeps the order of the table's rows.
      /// </summary>
      public List<T> Deserialize<T>()
      {
         ConstructorInfo constructor = objType.GetConstructor(Type.EmptyTypes);
         List<T> objList = new List<T>(table.Rows.Count);
         foreach (DataRow row in table.Rows)
         {
            T obj = (T)constructor.Invoke(null);
            Deserialize(row, obj);
            objList.Add(obj);
         }
         return objList;
      }

      public object Deserialize(DataRow row)
      {
         object obj = CreateObject(objType);
         Deserialize(row, obj);
         return obj;
      }

      private object CreateObject(Type objType)
      {
         return Activator.CreateInstance(objType);
      }

      /// <summary>
      /// Cells that are null or DBNull are skipped, so those members keep the values the
      /// constructor gave them. The callback runs after all members are set and gets the row as its
      /// argument.
      /// </summary>
      private void Deserialize(DataRow row, object obj)
      {
         foreach (KeyValuePair<MemberInfo, DataColumn> pair in columns)
         {
            object cell = row[pair.Value];
            if (cell != null && !(cell is DBNull))
            {
               SetMemberValue(pair.Key, obj, cell);
            }
         }
         IDeserializationCallback callback = obj as IDeserializationCallback;
         if (callback != null)
         {
            callback.OnDeserialization(row);
         }
      }

      /// <summary>
      /// A failed conversion or assignment is written to Trace and not thrown. That member stays
      /// unchanged and the other members are still set.
      /// </summary>
      private void SetMemberValue(MemberInfo memberInfo, object obj, object value)
      {
         FieldInfo fieldInfo = memberInfo as FieldInfo;
         if (fieldInfo != null)
         {
            try
            {
               fieldInfo.SetValue(obj, ConvertValueType(memberInfo, fieldInfo.FieldType, obj, value));
            }
            catch (Exception e)
            {
               Trace.WriteLine(string.Format("Deserialize {0}.{1} error:", obj.GetType().FullName, memberInfo.Name) + e.Message);
            }
         }
         else
         {
            PropertyInfo propInfo = memberInfo as PropertyInfo;
            if (propInfo != null)
            {
               try
               {
                  propInfo.SetValue(obj, ConvertValueType(memberInfo, propInfo.PropertyType, obj, value), null);
               }
               catch (Exception e)
               {
                  Trace.WriteLine(string.Format("Deserialize {0}.{1} error:", obj.GetType().FullName, memberInfo.Name) + e.Message);
               }
            }
         }
      }

      /// <summary>
      /// The conversion depends on the member type. An object member takes the cell as it is. A
      /// byte[] member decodes a string cell from Base64. An enum member parses a string cell
      /// ignoring case, so "red" matches Red, and turns a number into the enum with that value.
      /// Other non-generic types use Convert.ChangeType, so an Int64 cell of 5 becomes Int32 5 for
      /// an int member. A byte[] cell going to a string member is decoded as UTF-8. Generic member
      /// types, such as Nullable&lt;int&gt;, get the cell unchanged.
      /// </summary>
      private object ConvertValueType(MemberInfo memberInfo, Type dataType, object obj, object value)
      {
         if (dataType == typeof(object))
         {
            return value;
         }
         else if (value is string && dataType.IsArray && dataType == typeof(byte[]))
         {
            value = Convert.FromBase64String((string)value);
         }
         else if (dataType.IsEnum)
         {
            if (value is string)
            {
               value = Enum.Parse(dataType, (string)value, true);
            }
            else
            {
               value = Enum.ToObject(dataType, value);
            }
         }
         else if (!dataType.IsGenericType)
         {
            if (value is IConvertible)
            {
               value = Convert.ChangeType(value, dataType);
            }
            else if (dataType == typeof(string) && value is byte[])
            {
               value = Encoding.UTF8.GetString((byte[])value);
            }
         }
         return value;
      }

      /// <summary>
      /// Adds one row per item to this serializer's own table and returns that same table. The new
      /// rows are in the Added state, and calling this again adds more rows.
      /// </summary>
      public DataTable Serialize<T>(IList<T> dataList)
      {
         foreach (T data in dataList)
         {
            DataRow row = table.NewRow();
            Serialize(objType, fieldInfos, propInfos, data, row);
            table.Rows.Add(row);
         }
         return table;
      }

      /// <summary>
      /// Adds the row before filling it, so the row edits below work on a row that is already
      /// attached. A state other than the three handled leaves an added row whose values were not
      /// set.
      /// </summary>
      public DataTable Serialize(object originalData, object currentData, DataItemState itemState)
      {
         DataRow row = table.NewRow();
         table.Rows.Add(row);
         switch (itemState)
         {
            case DataItemState.Added:
               Serialize(objType, fieldInfos, propInfos, currentData, row);
               break;
            // Writing the original values and then calling AcceptChanges makes them the row's
            // Original version. The edit that follows stores the current values, so the row ends
            // as Modified with both versions.
            case DataItemState.Modified:
               Serialize(objType, fieldInfos, propInfos, originalData, row);
               row.AcceptChanges();
               row.BeginEdit();
               Serialize(objType, fieldInfos, propInfos, currentData, row);
               row.EndEdit();
               break;
            // After AcceptChanges, Delete marks the row Deleted, and the current values stay
            // readable as its Original version.
            case DataItemState.Deleted:
               Serialize(objType, fieldInfos, propInfos, currentData, row);
               row.AcceptChanges();
               row.Delete();
               break;
         }

         return table;
      }

      /// <summary>
      /// Walks the column map, so only mapped members are written.
      /// </summary>
      private void Serialize(Type objType, FieldInfo[] fieldInfos, PropertyInfo[] propInfos, object obj, DataRow row)
      {
         foreach (KeyValuePair<MemberInfo, DataColumn> pair in columns)
         {
            FieldInfo fieldInfo = pair.Key as FieldInfo;
            if (fieldInfo != null)
            {
               // A string member stored in a byte[] column is written as UTF-8 bytes. A null
               // string leaves that cell at its default value.
               if (pair.Value.DataType == typeof(byte[]) && fieldInfo.FieldType == typeof(string))
               {
                  string fieldValue = (string)fieldInfo.GetValue(obj);
                  if (fieldValue != null)
                  {
                     row[pair.Value] = Encoding.UTF8.GetBytes(fieldValue);
                  }
               }
               else
               {
                  row[pair.Value] = fieldInfo.GetValue(obj);
               }
            }
            else
            {
               PropertyInfo propertyInfo = pair.Key as PropertyInfo;
               if (propertyInfo != null)
               {
                  if (pair.Value.DataType == typeof(byte[]) && propertyInfo.PropertyType == typeof(string))
                  {
                     string propValue = (string)propertyInfo.GetValue(obj, null);
                     if (propValue != null)
                     {
                        row[pair.Value] = Encoding.UTF8.GetBytes(propValue);
                     }
                  }
                  else
                  {
                     row[pair.Value] = propertyInfo.GetValue(obj, null);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Members marked NonSerialized, either directly or through inheritance, are left out. The
      /// column name is taken from XmlAttribute's AttributeName if that attribute is present, and
      /// from the member's name otherwise. A member is mapped only when the table already has a
      /// column with that name.
      /// </summary>
      private void AddExistColumn(DataTable table, MemberInfo memberInfo)
      {
         NonSerializedAttribute attr = (NonSerializedAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(NonSerializedAttribute), true);
         if (attr == null)
         {
            XmlAttributeAttribute xml = (XmlAttributeAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlAttributeAttribute), true);
            string name;
            if (xml != null)
            {
               name = xml.AttributeName;
            }
            else
            {
               name = memberInfo.Name;
            }
            DataColumn dc = table.Columns[name];
            if (dc != null)
            {
               columns.Add(memberInfo, dc);
            }
         }
      }

      /// <summary>
      /// Works like AddExistColumn, except that it creates a column of the member's type when the
      /// table has none with that name, so the member is always mapped.
      /// </summary>
      private void AddNewColumn(DataTable table, MemberInfo memberInfo, Type dataType)
      {
         NonSerializedAttribute attr = (NonSerializedAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(NonSerializedAttribute), true);
         if (attr == null)
         {
            XmlAttributeAttribute xml = (XmlAttributeAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlAttributeAttribute), true);
            string name;
            if (xml != null)
            {
               name = xml.AttributeName;
            }
            else
            {
               name = memberInfo.Name;
            }
            DataColumn dc = table.Columns[name];
            if (dc == null)
            {
               dc = table.Columns.Add(name, dataType);
            }
            columns.Add(memberInfo, dc);
         }
      }

      /// <summary>
      /// Maps each field in array order, so the field mappings come before the property mappings
      /// that the constructor adds next.
      /// </summary>
      private void AddExistColumns(DataTable table, FieldInfo[] members)
      {
         foreach (FieldInfo fieldInfo in members)
         {
            AddExistColumn(table, fieldInfo);
         }
      }

      private void AddExistColumns(DataTable table, PropertyInfo[] members)
      {
         foreach (PropertyInfo propInfo in members)
         {
            AddExistColumn(table, propInfo);
         }
      }

      /// <summary>
      /// Each new column takes the field's declared type as its data type.
      /// </summary>
      private void AddNewColumns(DataTable table, FieldInfo[] members)
      {
         foreach (FieldInfo fieldInfo in members)
         {
            AddNewColumn(table, fieldInfo, fieldInfo.FieldType);
         }
      }

      private void AddNewColumns(DataTable table, PropertyInfo[] members)
      {
         foreach (PropertyInfo propInfo in members)
         {
            AddNewColumn(table, propInfo, propInfo.PropertyType);
         }
      }
   }
}

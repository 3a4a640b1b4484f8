/*
 * Converts object graphs to and from XML through reflection. Writing produces a root "Array"
 * element with one child per item, named after the item's runtime type. Each item's public fields
 * and read-write properties become child elements, or attributes when the UseAttribute flag is
 * set. Reading resolves element names only through types registered with AddType, plus the preset
 * "string", so callers must register every item type before calling DeserializeList. Type names,
 * reflection attributes and default values are cached in dictionaries that all calls on an
 * instance share, and an Internal_Type attribute records any runtime type that differs from the
 * declared one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Globalization;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
	/// <summary>
	/// Each instance keeps its own registered types and caches, so registrations made on one
	/// instance are not seen by another.
	/// </summary>
	public class XmlSerializer : IDisposable 
	{
		#region Private Proeprties
		/// <summary>
		/// We use the culture info to store the type naming convention, and not the language, because we want the naming to be the same
		/// </summary>
		private readonly CultureInfo m_SerilizationCulture = new CultureInfo("en-US");
		/// <summary>
		/// Caches a boxed default per value type, so isDefaultValue calls Activator.CreateInstance
		/// only once per type.
		/// </summary>
		Dictionary<Type, object> m_DefaultValues = new Dictionary<Type, object>();
		/// <summary>
		/// Maps XML type names to types. Keys are a type's Name, or for generic lists that Name
		/// plus "_" plus the element type's Name.
		/// </summary>
		Dictionary<string, Type> m_Types = new Dictionary<string, Type>();
		/// <summary>
		/// Caches GetCustomAttributes(false) results per member or type. Entries stay until
		/// Dispose.
		/// </summary>
		Dictionary<PropertyInfo, object[]> m_PropertiesAttributes = new Dictionary<PropertyInfo, object[]>();
		Dictionary<FieldInfo, object[]> m_FieldAttributes = new Dictionary<FieldInfo, object[]>();
		Dictionary<Type, object[]> m_TypeAttributes = new Dictionary<Type, object[]>();
		/// <summary>
		/// These names are written into the XML and matched again when reading, so writer and
		/// reader must agree on them.
		/// </summary>
		const string k_InternalTypeAttributeName = "Internal_Type";
		const string k_InternalListTypeAttributeName = "List_Type";
		const string k_ListTypeName = "List";
		/// <summary>
		/// Optional hook that adds extra simple types with their own string conversion. When it is
		/// null, only value types and string count as simple.
		/// </summary>
		private readonly ISimpleTypeSerialization m_SimpleTypeSerializer;
		#endregion Private Proeprties

		#region Private Methods
		/// <summary>
		/// Unlike the reading paths, this lookup may fall back to Type.GetType, which can resolve
		/// names that were never registered.
		/// </summary>
		private Type getType(string i_Name, string i_ListTypeName = null, bool i_ExceptionWhenNoType = true)
		{
			return resolveType(i_Name, i_ListTypeName, i_ExceptionWhenNoType, true);
		}

		/// <summary>
		/// Tries the registered key first, then Type.GetType when allowed, then, for "List", a scan
		/// of registered types. Example: a List&lt;Foo&gt; stored in a field of another type is
		/// written with Internal_Type "List" and List_Type "Foo". AddType registered that list
		/// under "List`1_Foo", so the key "List_Foo" misses. The scan then finds the List&lt;&gt;
		/// whose argument Name is "Foo" and caches it under "List_Foo".
		/// </summary>
		private Type resolveType(string i_Name, string i_ListTypeName, bool i_ExceptionWhenNoType, bool i_AllowRuntimeLookup)
		{
			Type result;
			string typeKey = i_Name;
			if (i_ListTypeName != null)
			{
				typeKey += "_" +i_ListTypeName;
			}
			if (!m_Types.TryGetValue(typeKey, out result) && i_AllowRuntimeLookup)
			{
				result = Type.GetType(typeKey);
				if (result != null)
				{
					m_Types.Add(typeKey, result);
				}
			}
			if (result == null && i_ListTypeName != null && i_Name == k_ListTypeName)
			{
				foreach (var type in m_Types.Values)
				{
					if (isGenericList(type) && type.GetGenericArguments()[0].Name == i_ListTypeName)
					{
						result = type;
						m_Types.Add(typeKey, result);
						break;
					}
				}
			}
		
			// With UnknownTypeAsString set, an unknown name reads as plain text instead of
			// throwing. With i_ExceptionWhenNoType false, the result is null.
			if (result == null && i_ExceptionWhenNoType)
			{
				if ((Flags & XmlSerializerFlags.UnknownTypeAsString) != 0)
					result = typeof (string);
				else
					throw new Exception("Could not find type: " + typeKey);
			}
			return result;
		}

		/// <summary>
		/// Simple types are written as text rather than as nested members. Every value type counts,
		/// including user structs.
		/// </summary>
		private static bool isSimpleType(Type i_Type, ISimpleTypeSerialization i_SimpleTypeSerializer)
		{
			return i_Type.IsValueType || i_Type == typeof(string) || (i_SimpleTypeSerializer != null && i_SimpleTypeSerializer.IsSimpleType(i_Type));
		}

		/// <summary>
		/// Null becomes empty text. A DateTime is converted to UTC and written as seven
		/// underscore-separated parts, year through millisecond, which readSingleValue splits and
		/// converts back to local time. Other values use the custom serializer if it claims the
		/// type, otherwise culture-formatted text.
		/// </summary>
		private static string simpleValueToString(object i_Value, IFormatProvider i_IFormatProvider, ISimpleTypeSerialization i_SimpleTypeSerializer)
		{
			if (i_Value == null)
				return "";
			
			if (i_Value is DateTime)
			{
				DateTime date = ((DateTime)i_Value).ToUniversalTime();
				return string.Format(i_IFormatProvider, "{0}_{1}_{2}_{3}_{4}_{5}_{6}", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
			}

			if (i_SimpleTypeSerializer!= null && i_SimpleTypeSerializer.IsSimpleType(i_Value.GetType()))
			{
				return i_SimpleTypeSerializer.ConvertForSerialization(i_Value);
			}

			return string.Format(i_IFormatProvider, "{0}", i_Value);
		}

		/// <summary>
		/// Counts null, a value type equal to its default (0, false, enum value 0) or an empty
		/// collection as default. Any other reference object is never default.
		/// </summary>
		private bool isDefaultValue(object i_Value)
		{
			bool isDefault = false;
			if (i_Value == null)
			{
				isDefault = true;
			}
			else
			{
				Type type = i_Value.GetType();
				if (type.IsValueType)
				{
					object defaultValue;
					if (!m_DefaultValues.TryGetValue(type, out defaultValue))
					{
						defaultValue = Activator.CreateInstance(type);
						m_DefaultValues.Add(type, defaultValue);
					}

					return defaultValue.Equals(i_Value);
				}
				else
				{
					// Only checks whether the enumerator yields a first item, so large collections
					// are not walked.
					if ((isCollection(i_Value.GetType()) && !((IEnumerable)i_Value).GetEnumerator().MoveNext()))
					{
						isDefault = true;
					}
				}
			}
			return isDefault;
		}

		/// <summary>
		/// Matches the exact attribute type only, so a subclass of i_AttributeType is not found.
		/// </summary>
		private bool hasAttribute(object[] i_Attributes, Type i_AttributeType)
		{
			foreach (object attribute in i_Attributes)
			{
				if (attribute.GetType().Equals(i_AttributeType))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Members marked NonSerialized or XmlIgnore (exact type) are skipped on write. Reading
		/// still fills them if the XML names them.
		/// </summary>
		private bool shouldSerialize(object[] i_Attributes)
		{
			bool shouldSerialize = true;
			foreach (Attribute attribute in i_Attributes)
				if (attribute.GetType().Equals(typeof(NonSerializedAttribute)) || attribute.GetType().Equals(typeof(XmlIgnoreAttribute)))
					shouldSerialize = false;

			return shouldSerialize;
		}

		/// <summary>
		/// On the first call for a member it reflects, and later calls reuse the cached array.
		/// </summary>
		private object[] propertiesAttributes(PropertyInfo i_PropertyInfo)
		{
			object[] attributes;
			if (!m_PropertiesAttributes.TryGetValue(i_PropertyInfo, out attributes))
			{
				attributes = i_PropertyInfo.GetCustomAttributes(false);
				m_PropertiesAttributes.Add(i_PropertyInfo, attributes);
			}
			return attributes;
		}

		private object[] typeAttributes(Type i_Type)
		{
			object[] attributes;
			if (!m_TypeAttributes.TryGetValue(i_Type, out attributes))
			{
				attributes = i_Type.GetCustomAttributes(false);
				m_TypeAttributes.Add(i_Type, attributes);
			}
			return attributes;
		}

		private object[] fieldAttributes(FieldInfo i_FieldInfo)
		{
			object[] attributes;
			if (!m_FieldAttributes.TryGetValue(i_FieldInfo, out attributes))
			{
				attributes = i_FieldInfo.GetCustomAttributes(false);
				m_FieldAttributes.Add(i_FieldInfo, attributes);
			}
			return attributes;
		}
		
		/// <summary>
		/// Any non-simple type implementing IEnumerable is a collection. String is enumerable but
		/// is excluded by the simple-type test first.
		/// </summary>
		private bool isCollection(Type i_Type)
		{
			if (isSimpleType(i_Type, m_SimpleTypeSerializer))
				return false;

			return i_Type.GetInterface(typeof (IEnumerable).FullName) != null;
		}

		/// <summary>
		/// Only closed List&lt;T&gt; types match. Other generic collections and arrays do not.
		/// </summary>
		private bool isGenericList (Type i_Type)
		{
			return i_Type.IsGenericType && (i_Type.GetGenericTypeDefinition() == typeof(List<>));
		}

		/// <summary>
		/// A null value writes nothing. A non-null value is written when it is primitive,
		/// non-default, or its runtime type differs from i_FieldType. So a zero int field is still
		/// written (int is primitive), while an empty list field of matching type is dropped. A
		/// boxed 0 in an int? field is written because int differs from int?.
		/// </summary>
		private void writeValue(XmlWriter i_Writer, string i_Name, object i_Value, Type i_FieldType, bool forceNonAttribute)
		{
			try
			{
				if (i_Value != null)
				{
					if (i_Value.GetType().IsPrimitive || !isDefaultValue(i_Value) || (i_Value is object && i_Value.GetType() != i_FieldType))
					{
						if (isCollection(i_Value.GetType()))
						{
							i_Writer.WriteStartElement(i_Name);
							// A collection whose runtime type differs from the declared type gets
							// Internal_Type so reading can rebuild it. Generic lists store "List"
							// and the element type's Name in List_Type instead of their "List`1"
							// name.
							if (i_Value.GetType() != i_FieldType)
							{
								if (isGenericList(i_Value.GetType()))
								{
									i_Writer.WriteAttributeString(k_InternalTypeAttributeName, k_ListTypeName);
									i_Writer.WriteAttributeString(k_InternalListTypeAttributeName, i_Value.GetType().GetGenericArguments()[0].Name);
								}
								else
								{
									i_Writer.WriteAttributeString(k_InternalTypeAttributeName, i_Value.GetType().Name);
								}
							}

							// The first non-null item fixes the expected type, so later items of
							// another type get an Internal_Type attribute. Passing true keeps
							// items as elements even under UseAttribute.
							Type elementType = null;
							foreach (object item in (IEnumerable)i_Value)
							{
								if (elementType == null && item != null)
								{
									elementType = item.GetType();
								}
								writeValue(i_Writer, item == null ? "" : item.GetType().Name, item, elementType, true);
							}

							i_Writer.WriteEndElement();
						}
						else
						{
							// When true, no Internal_Type attribute is written. It is true when
							// the runtime type matches the declared type or the declared type's
							// Nullable underlying type.
							bool typeAttrIsNeeded = i_Value == null || i_Value.GetType() == i_FieldType || (Nullable.GetUnderlyingType(i_FieldType) != null && i_Value.GetType() == Nullable.GetUnderlyingType(i_FieldType));
							// The start tag stays open only until the first child element is
							// written. Simple members that follow a nested element therefore
							// become child elements, and since fields are written before
							// properties, this order decides which members can be attributes.
							bool isAttributeValueNeeded = i_Writer.WriteState == WriteState.Element && !forceNonAttribute;
							if (((Flags & XmlSerializerFlags.UseAttribute) != 0 && (i_Value == null || isSimpleType(i_Value.GetType(), m_SimpleTypeSerializer))) && typeAttrIsNeeded && isAttributeValueNeeded)
							{
								// Attribute text uses the same conversion as element text, so
								// readSingleItemOfType can read attributes back through
								// readSingleValue.
								i_Writer.WriteAttributeString(i_Name, simpleValueToString(i_Value, m_SerilizationCulture, m_SimpleTypeSerializer));
							}
							else
							{
								i_Writer.WriteStartElement(i_Name);
								if (!typeAttrIsNeeded)
								{
									i_Writer.WriteAttributeString(k_InternalTypeAttributeName, i_Value.GetType().Name);
								}

								if (i_Value == null || isSimpleType(i_Value.GetType(), m_SimpleTypeSerializer))
								{
									string simpleValue = simpleValueToString(i_Value, m_SerilizationCulture, m_SimpleTypeSerializer);
									i_Writer.WriteString(simpleValue);
								}
								else 
								{
									Type type = i_Value.GetType();
									// Passing true reuses the element just opened instead of
									// opening one named after the type.
									writeSingleItem(i_Writer, i_Value, type, type.GetFields(), type.GetProperties(), true);
								}

								i_Writer.WriteEndElement();

							}
						}	
					}
				}
			}
			catch (Exception e)
			{
				// Wraps the error with the member name, so nested failures form a chain of
				// exceptions that traces the path through the object graph.
				throw new Exception("Failed to write value: " + i_Name, e);
			}
		}

		/// <summary>
		/// Skips fields marked NonSerialized or XmlIgnore. The declared field type decides whether
		/// Internal_Type is needed.
		/// </summary>
		private void writeField(XmlWriter i_Writer, FieldInfo i_FieldInfo, object i_Item)
		{
			if (shouldSerialize(fieldAttributes(i_FieldInfo)))
			{
				object value = i_FieldInfo.GetValue(i_Item);
				writeValue(i_Writer, i_FieldInfo.Name, value, i_FieldInfo.FieldType, false);
			}
		}

		/// <summary>
		/// Only properties with both a getter and a setter are written, so read-only properties
		/// such as Count never reach the XML.
		/// </summary>
		private void writeProperty(XmlWriter i_Writer, PropertyInfo i_PropertyInfo, object i_Item)
		{
			if (shouldSerialize(propertiesAttributes(i_PropertyInfo)) && i_PropertyInfo.CanRead && i_PropertyInfo.CanWrite)
			{
				object value = i_PropertyInfo.GetValue(i_Item, new object[0]);
				writeValue(i_Writer, i_PropertyInfo.Name, value, i_PropertyInfo.PropertyType, false);
			}
		}

		/// <summary>
		/// True for i_AlreadyInElement means the caller already opened the element. False wraps the
		/// members in an element named after the type's Name, which readSingleItem later resolves.
		/// </summary>
		private void writeSingleItem(XmlWriter i_Writer, object i_Item, Type i_Type, FieldInfo[] i_Fields, PropertyInfo[] i_Properties, bool i_AlreadyInElement)
		{
			if (!i_AlreadyInElement)
				i_Writer.WriteStartElement(i_Type.Name);
			foreach (FieldInfo fieldInfo in i_Fields)
				writeField(i_Writer, fieldInfo, i_Item);
		
			foreach (PropertyInfo propertyInfo in i_Properties)
				writeProperty(i_Writer, propertyInfo, i_Item);

			if (!i_AlreadyInElement)
				i_Writer.WriteEndElement();
		}

		/// <summary>
		/// Null items are skipped here, so reading back yields fewer items than the collection
		/// held.
		/// </summary>
		private void writeList(XmlWriter i_Writer, System.Collections.ICollection i_List, string i_Name)
		{
			i_Writer.WriteStartElement(i_Name);
				  
			bool isFirst = true;
			Type type = null;
			FieldInfo[] fields = null;
			PropertyInfo[] properties = null;

			// Type, fields and properties come from the first item and are reused for every item
			// of the same type. An empty collection yields an empty element.
			foreach (object item in i_List)
			{
				if (item == null)
					continue;
				if (isFirst || item.GetType() != type)
				{
					isFirst = false;
					
					type = item.GetType();
					fields = type.GetFields();
					properties = type.GetProperties();
				}

				writeSingleItem(i_Writer, item, type, fields, properties, false);
			}

			i_Writer.WriteEndElement();
		}

		/// <summary>
		/// On failure it logs the enum name, text and node XML, ignores any logging error, and
		/// returns default(T). That is 0 for int, which adds nothing to a flags sum, or null for
		/// object, which makes readSingleValue throw its "Could not parse" exception.
		/// </summary>
		static T tryParseEnum<T>(XmlNode node, Type enumType, string value, bool ignoreCase = false)
		{
			try
			{
				return (T) Enum.Parse(enumType, value, ignoreCase);
			}
			catch (Exception e)
			{
				try
				{
					LogHelper.GetLogger(false).LogErrorEx(string.Format("Error parsing enum: {0} (value: {1}) : {2}", enumType.Name, value,
						node.OuterXml), e);
				}
				catch { }

				return default(T);
			}
		}

		/// <summary>
		/// An Internal_Type attribute overrides i_Type. It is resolved without runtime lookup, so
		/// an unregistered name throws, or reads as string under UnknownTypeAsString.
		/// </summary>
		private object readSingleValue(XmlNode i_Node, Type i_Type)
		{
			object value = null;
			
			XmlAttribute internalTypeAttribute = i_Node.Attributes?[k_InternalTypeAttributeName];
			if (internalTypeAttribute != null)
			{
				string listTypeName = null;
				XmlAttribute listTypeAttribute = i_Node.Attributes?[k_InternalListTypeAttributeName];
				if (listTypeAttribute != null)
					listTypeName = listTypeAttribute.InnerText;

				i_Type = resolveType(i_Node.Attributes[k_InternalTypeAttributeName].InnerText, listTypeName, true, false);
			} 
			
			if (typeof(string) == i_Type)
			{
				value = i_Node.InnerText;
			}
			// An int? node with empty text yields null, the only null the final check accepts.
			if (typeof (Nullable<int>) == i_Type)
			{
				if (string.IsNullOrEmpty(i_Node.InnerText))
					value = null;
				else
					value = int.Parse(i_Node.InnerText, m_SerilizationCulture);
			}
			else if (i_Type.IsValueType)
			{
				// Among value types only enums, bool, double, long, int and DateTime have
				// branches. Any other, such as float, decimal, bool? or a user struct, leaves
				// value null and triggers the exception below.
				if (i_Type.IsEnum)
				{
					// Flags values are written as names joined by ", ". Example: "Read, Write"
					// splits on spaces into "Read," and "Write", the comma is trimmed, and the
					// names parse to, say, 1 and 2. Their sum 3 is then parsed back into the enum.
					// Unlike the plain enum branch, this parse is case-sensitive.
					if (hasAttribute(typeAttributes(i_Type), typeof(FlagsAttribute)))
					{
						string[] vals = i_Node.InnerText.Split(' ');
						int res = 0;
						
						foreach (string val in vals)
						{
							string unseparatedVal = val;
							if(val.EndsWith(","))
								unseparatedVal = val.Substring(0, val.Length - 1);

							res += tryParseEnum<int>(i_Node, i_Type, unseparatedVal);
						}

						value = tryParseEnum<object>(i_Node, i_Type, res.ToString());
					}
					else
						value = tryParseEnum<object>(i_Node, i_Type, i_Node.InnerText, true);
				}
				else if (typeof(bool) == i_Type)
				{
					value = bool.Parse(i_Node.InnerText);
				}
				else if (typeof(double) == i_Type)
				{
					if (i_Node.InnerText == "NaN")
						value = double.NaN;
					else
						value = double.Parse(i_Node.InnerText, m_SerilizationCulture);
				}
				else if (typeof(long) == i_Type)
				{
					value = long.Parse(i_Node.InnerText, m_SerilizationCulture);
				}
				else if (typeof(int) == i_Type)
				{
					value = int.Parse(i_Node.InnerText, m_SerilizationCulture);
				}
				else if (typeof(DateTime) == i_Type)
				{
					// Rebuilds the seven UTC parts written by simpleValueToString and converts the
					// result to local time. Text with fewer parts throws an index error.
					string[] vals = i_Node.InnerText.Split('_');
					value = new DateTime(
						int.Parse(vals[0], m_SerilizationCulture), int.Parse(vals[1], m_SerilizationCulture), int.Parse(vals[2], m_SerilizationCulture), int.Parse(vals[3], m_SerilizationCulture), int.Parse(vals[4], m_SerilizationCulture), int.Parse(vals[5], m_SerilizationCulture),
						int.Parse(vals[6], m_SerilizationCulture), DateTimeKind.Utc).ToLocalTime();
				}
			}
			else if (m_SimpleTypeSerializer != null && m_SimpleTypeSerializer.IsSimpleType(i_Type))
			{
				value = m_SimpleTypeSerializer.ConvertForDeserialization(i_Node.InnerText);
			}
			else if (isCollection(i_Type))
			{
				// Each child is read as its own item, typed by its element name, then copied into
				// the declared collection type by CloneList.
				List<object> list = new List<object>();
				readList(i_Node, list);
				value = CloneList(list, i_Type);
			}
			else if (!isSimpleType(i_Type, m_SimpleTypeSerializer))
			{
				value = readSingleItemOfType(i_Node, i_Type);
			}

			// A null here means no branch produced a value: the member type is unsupported or the
			// text did not parse.
			if (value == null && i_Type != typeof(int?))
				throw new Exception("Could not parse type '" + i_Type + "' from node: " + i_Node.Name);

			return value;
		}

		/// <summary>
		/// Matches the node's name against a public field first, then a property, on i_Item's
		/// runtime type. Attribute nodes arrive here too, since XmlAttribute is an XmlNode.
		/// Unmatched names are ignored unless RaiseExceptionWhenMissingField is set.
		/// </summary>
		private void readSingleValue(XmlNode i_Node, object i_Item)
		{
			FieldInfo fieldInfo = i_Item.GetType().GetField(i_Node.Name);
			if (fieldInfo != null)
			{
				object value = readSingleValue(i_Node, fieldInfo.FieldType);
				fieldInfo.SetValue(i_Item, value);
				return;
			}

			PropertyInfo propertyInfo = i_Item.GetType().GetProperty(i_Node.Name);
			if (propertyInfo != null)
			{
				object value = readSingleValue(i_Node, propertyInfo.PropertyType);
				propertyInfo.SetValue(i_Item, value, new object[0]);
				return;
			}

			if ((Flags & XmlSerializerFlags.RaiseExceptionWhenMissingField) != 0)
				throw new Exception("Could not find field or property named: " + i_Node.Name);
		}

		/// <summary>
		/// Complex objects are created with their parameterless constructor, so a type without one
		/// fails with the wrapped "Failed to parse item" exception. Attributes are read only under
		/// UseAttribute, matching how writeValue emits them, and Internal_Type is skipped as
		/// metadata.
		/// </summary>
		private object readSingleItemOfType(XmlNode i_Node, Type i_Type)
		{
			try
			{
				object o;
				if (isSimpleType(i_Type, m_SimpleTypeSerializer))
				{
					o = readSingleValue(i_Node, i_Type);
				}
				else
				{
					o = Activator.CreateInstance(i_Type);
					foreach (XmlNode node in i_Node.ChildNodes)
					{
						readSingleValue(node, o);
					}

					if ((Flags & XmlSerializerFlags.UseAttribute) != 0)
					{
						foreach (XmlNode node in i_Node.Attributes)
						{
							if (node.Name != k_InternalTypeAttributeName)
								readSingleValue(node, o);
						}
					}
				}
				return o;
			}
			catch (Exception e)
			{
				throw new Exception("Failed to parse item: " + i_Node.OuterXml,e);
			}
		}

		/// <summary>
		/// An item element's name must be a registered type Name because runtime lookup is off. For
		/// example, a list of ints writes "Int32" elements, which read back only after
		/// AddType&lt;int&gt;().
		/// </summary>
		private object readSingleItem(XmlNode i_Node)
		{
			return readSingleItemOfType(i_Node, resolveType(i_Node.Name, null, true, false));
		}
		
		private void readList(XmlNode i_Node, System.Collections.IList i_List)
		{
			foreach (XmlNode node in i_Node.ChildNodes)
			{
				i_List.Add(readSingleItem(node));
			}
		}
		#endregion Private Methods

		#region Public Functions
		/// <summary>
		/// Only "string" is registered up front, so every other type that will be read back must be
		/// added.
		/// </summary>
		public XmlSerializer(ISimpleTypeSerialization i_SimpleTypeSerializer = null)
		{
			m_Types.Add("string", typeof(string));
			m_SimpleTypeSerializer = i_SimpleTypeSerializer;
		}
	
		/// <summary>
		/// You should dispose me after use
		/// </summary>
		/// <param name="i_Stream">Stream to write the data</param>
		/// <param name="i_List">List we want to serialize</param>
		public void SerializeList(Stream i_Stream, System.Collections.ICollection i_List)
		{
			// The declaration is written as raw bytes before the XmlTextWriter starts. The writer
			// is flushed but not closed, so i_Stream stays open.
			string xmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n";
			byte[] headerData = System.Text.Encoding.UTF8.GetBytes(xmlHeader);
			i_Stream.Write(headerData, 0, headerData.Length);

			XmlTextWriter writer = new XmlTextWriter(i_Stream, System.Text.Encoding.UTF8);
			if (((Flags & XmlSerializerFlags.ReadableXml) != 0))
				writer.Formatting =Formatting.Indented;
			
			// DeserializeList looks for this root name.
			writeList(writer,i_List, "Array");

			writer.Flush();
		}

		public void AddType<T>()
		{
			AddType(typeof (T));
		}

		/// <summary>
		/// Generic lists register under "List`1_" plus the element type's Name, other types under
		/// their plain Name. Two types sharing a Name from different namespaces therefore compete
		/// for one key.
		/// </summary>
		public void AddType(Type i_Type)
		{
			string typeName = i_Type.Name;
			if (isGenericList(i_Type))
			{
				typeName += "_" + i_Type.GetGenericArguments()[0].Name;
			}
			addType(typeName, i_Type);
		}

		private void addType(string i_Name, Type i_Type)
		{
			// With AllowMultipleAddType set, re-adding the same type is accepted, but a different
			// type under a taken name throws. Without the flag, Dictionary.Add throws on any
			// repeated name, even for the same type.
			if ((Flags & XmlSerializerFlags.AllowMultipleAddType) == XmlSerializerFlags.AllowMultipleAddType)
			{
				if (m_Types.ContainsKey(i_Name) && m_Types[i_Name] != i_Type)
				{
					throw new Exception("Try to add two different types, under the same name '" + i_Name + "'");
				}

				m_Types[i_Name] = i_Type;
			}
			else
				m_Types.Add(i_Name, i_Type);
			
			// we add also generic types. a GenericType, MyType<SecondType>, also will register SecondType
			if (i_Type.IsGenericType)
			{
				// Generic arguments are registered under their own Name, recursively for nested
				// generics, unless that name is already taken.
				foreach (var genericParameter in i_Type.GetGenericArguments())
				{
					if (!m_Types.ContainsKey(genericParameter.Name))
						addType(genericParameter.Name, genericParameter);
				}
			}
		}

		/// <summary>
		/// Receives an array and adds it's element to the input list
		/// </summary>
		public void DeserializeList(XmlReader i_Reader, System.Collections.IList i_List, out XmlDocument doc)
		{
			// With RemoveComments set, the caller's reader is wrapped in one that skips comments.
			// Only that wrapper is disposed by this method.
			XmlReader reader = i_Reader;
			bool disposeOfReader = false;
			if ((Flags & XmlSerializerFlags.RemoveComments) != 0)
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreComments = true;
				reader = XmlReader.Create(i_Reader, settings);
				disposeOfReader = true;
			}
			doc = new XmlDocument();
			doc.Load(reader);

			// Skips top-level nodes such as the XML declaration until one whose name starts with
			// "Array". If none exists, the walk reaches null and throws.
			XmlNode node = doc.FirstChild;
			while (!node.Name.StartsWith("Array"))
				node = node.NextSibling;

			readList(node, i_List);

			if (disposeOfReader)
				reader.Dispose();
			// doc is handed back only when KeepXmlDocument is set; otherwise the out value is
			// null.
			if ((Flags & XmlSerializerFlags.KeepXmlDocument) == 0)
				doc = null;
		}

		/// <summary>
		/// Creates and disposes its own reader around i_Stream.
		/// </summary>
		public void DeserializeList(Stream i_Stream, System.Collections.IList i_List, out XmlDocument doc)
		{
			XmlReader reader = XmlReader.Create(i_Stream);
			
			DeserializeList(reader, i_List, out doc);
			reader.Dispose();
		}

		public void DeserializeList(Stream i_Stream, System.Collections.IList i_List)
		{
			XmlDocument doc;
			XmlReader reader = XmlReader.Create(i_Stream);

			DeserializeList(reader, i_List, out doc);

			reader.Dispose();
		}

		/// <summary>
		/// Unlike deserialization, this public lookup may resolve names through Type.GetType and
		/// caches what it finds.
		/// </summary>
		public Type GetType(string i_Name, bool i_ExceptionWhenNoType)
		{
			return getType(i_Name, null, i_ExceptionWhenNoType);
		}

		/// <summary>
		/// Read by most methods at call time, so changing it between calls changes both writing and
		/// reading.
		/// </summary>
		public XmlSerializerFlags Flags { get; set; }

		/// <summary>
		/// Null equals only null. Otherwise objects are equal if Equals says so, or, for the same
		/// runtime type, if every read-write non-indexed property, every public field and each
		/// IList element by position compare equal, recursively. Different runtime types are
		/// unequal. So two distinct objects whose only public field holds 5 compare equal even if
		/// Equals returns false.
		/// </summary>
		public static bool SerializewiseEquals(object i_A, object i_B, ISimpleTypeSerialization i_SimpleTypeSerializer)
		{
			if (i_A == null || i_B == null)
				return i_A == i_B;

			if (i_A.Equals(i_B))
				return true;

			// Simple types that already failed Equals are unequal, with no member-wise comparison.
			if (isSimpleType(i_A.GetType(), i_SimpleTypeSerializer))
				return i_A.Equals(i_B);

			if (i_A.GetType().Equals(i_B.GetType()))
			{
				Type type = i_A.GetType();
				foreach (PropertyInfo propertyInfo in type.GetProperties())
				{
					if (!propertyInfo.CanRead || !propertyInfo.CanWrite || propertyInfo.GetGetMethod().GetParameters().Length != 0)
						continue;

					object valA = propertyInfo.GetValue(i_A, new object[0]);
					object valB = propertyInfo.GetValue(i_B, new object[0]);

					if (!SerializewiseEquals(valA, valB, i_SimpleTypeSerializer))
						return false;

				}

				foreach (FieldInfo fieldInfo in type.GetFields())
				{
					object valA = fieldInfo.GetValue(i_A);
					object valB = fieldInfo.GetValue(i_B);

					if (!SerializewiseEquals(valA, valB, i_SimpleTypeSerializer))
						return false;
				}
				if (i_A is IList)
				{
					IList listA = i_A as IList;
					IList listB = i_B as IList;

					if (listA.Count != listB.Count)
						return false;

					for (int i = 0; i < listA.Count; i++)
					{
						if (!SerializewiseEquals(listA[i], listB[i], i_SimpleTypeSerializer))
							return false;
					}

				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Makes a shallow copy. Simple values return the same instance, lists get their elements
		/// through CloneList, and read-write properties and public fields are assigned directly, so
		/// nested objects are shared with the original.
		/// </summary>
		public static object CloneObject(object i_ToClone, ISimpleTypeSerialization i_SimpleTypeSerializer)
		{
			if (i_ToClone == null)
				return null;

			Type type = i_ToClone.GetType();
			if (isSimpleType(type, i_SimpleTypeSerializer))
				return i_ToClone;

			object newObject;
			if (i_ToClone is IList)
				newObject = CloneList(i_ToClone as IList);
			else
				newObject = Activator.CreateInstance(type);

			// copy the properties
			foreach (PropertyInfo propertyInfo in type.GetProperties())
			{
				if (!propertyInfo.CanRead || !propertyInfo.CanWrite || propertyInfo.GetGetMethod().GetParameters().Length != 0)
					continue;

				object val = propertyInfo.GetValue(i_ToClone, new object[0]);
				propertyInfo.SetValue(newObject, val, new object[0]);
			}

			// Clone the fields
			foreach (FieldInfo fieldInfo in type.GetFields())
			{
				object val = fieldInfo.GetValue(i_ToClone);
				fieldInfo.SetValue(newObject, val);
			}
			
			return newObject;
		}

		/// <summary>
		/// i_Type lets readSingleValue copy a List&lt;object&gt; into the declared member type.
		/// Arrays are created with the element type and filled by index, so an element of the wrong
		/// type throws. Other types need a parameterless constructor.
		/// </summary>
		public static IList CloneList(IList i_ToClone, Type i_Type = null)
		{
			if (i_Type == null)
				i_Type = i_ToClone.GetType();

			IList newList;
			if (i_Type.IsArray)
			{
				newList = Array.CreateInstance(i_Type.GetElementType(), i_ToClone.Count);
				for (int i = 0; i < i_ToClone.Count; i++)
				{
					newList[i] = i_ToClone[i];
				}
			}
			else
			{
				newList = (IList) Activator.CreateInstance(i_Type);
				for (int i = 0; i < i_ToClone.Count; i++)
					newList.Add(i_ToClone[i]);
			}

			return newList;
		}
		#endregion Public Functions
		/// <summary>
		/// Clears every cache and registration, "string" included, so an instance reused afterwards
		/// must register its types again.
		/// </summary>
		public void Dispose()
		{
			m_DefaultValues.Clear();
			m_Types.Clear();
			m_PropertiesAttributes.Clear();
			m_FieldAttributes.Clear();
			m_TypeAttributes.Clear();
			GC.SuppressFinalize(this);
			GC.Collect();
		}
	}
}

using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using Obratec.Coordinates;
using Obratec.DataBinding;

namespace Obratec.Repository.XmlRepository
{
	/// <summary>
	/// Reads one element of a list while its owner is read.
	/// </summary>
	public delegate void XmlItemReadHandler(object item);

	/// <summary>
	/// Stores objects in xml documents. Each object is an &lt;element type="..." Version="..." XmlVersion="..."&gt;
	/// holding one child per persistent member (numbers in the invariant culture, coordinates as values separated by
	/// Separator) and, for lists, one &lt;element&gt; per list item. The members are those an IPersistentElements
	/// object names in its ElementOrder; otherwise its public read/write properties, and its read-only properties
	/// holding objects of the application, which are read back in place.
	/// </summary>
	public partial class XmlRepository
	{
		#region Fields

		/// <summary>
		/// Version of the xml form written by this repository.
		/// </summary>
		public const int CurrentXmlVersion = 1;

		/// <summary>
		/// Separates the values of a coordinate.
		/// </summary>
		public const string Separator = ";";

		[ThreadStatic]
		private static ArrayList writing;

		#endregion

		#region Documents

		/// <summary>
		/// Saves an object to an xml file.
		/// </summary>
		public void Save(object model, string fileName)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using(XmlWriter writer = XmlWriter.Create(fileName, settings))
			{
				writer.WriteStartDocument();
				this.WriteObject(writer, model);
				writer.WriteEndDocument();
			}
		}

		/// <summary>
		/// Loads an object from an xml file.
		/// </summary>
		public object Load(string fileName)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			using(XmlReader reader = XmlReader.Create(fileName, settings))
			{
				reader.MoveToContent();
				return this.ReadObject(reader);
			}
		}

		#endregion

		#region Writing

		/// <summary>
		/// Writes an object as an &lt;element&gt;.
		/// </summary>
		public void WriteObject(XmlWriter writer, object value)
		{
			if(writing == null) writing = new ArrayList();
			writing.Add(value);
			try
			{
				writer.WriteStartElement(ElementName);
				Type type = value.GetType();
				writer.WriteAttributeString(TypeAttributeName, type.FullName + ", " + type.Assembly.GetName().Name);
				IPersistentVersion versioned = value as IPersistentVersion;
				if(versioned != null) writer.WriteAttributeString(VersionName, versioned.Version.ToString(NumberFormat));
				writer.WriteAttributeString(XmlVersionName, CurrentXmlVersion.ToString(NumberFormat));

				IXmlSerializable serializable = value as IXmlSerializable;
				if(serializable != null) serializable.WriteXml(writer);
				else this.WriteElements(writer, value);

				writer.WriteEndElement();
			}
			finally
			{
				writing.RemoveAt(writing.Count - 1);
			}
		}

		/// <summary>
		/// Writes the persistent members of an object, then the items of a list.
		/// </summary>
		public void WriteElements(XmlWriter writer, object parent)
		{
			this.WriteElements(writer, parent, parent as IList);
		}

		/// <summary>
		/// Writes the persistent members of an object, then the items given.
		/// </summary>
		public void WriteElements(XmlWriter writer, object parent, ICollection items)
		{
			foreach(PersistentElement element in this.GetPersistentElements(parent))
			{
				object value;
				try { value = element.Value; }
				catch(TargetInvocationException) { continue; }	// a member that has no value yet throws
				if(value == null) continue;
				if(!IsText(element.Type) && IsWriting(value)) continue;

				writer.WriteStartElement(element.NameInXml);
				if(IsText(element.Type)) writer.WriteString(this.ToText(value));
				else this.WriteObject(writer, value);
				writer.WriteEndElement();
			}

			if(items == null) return;
			foreach(object item in items)
			{
				if(item != null && !IsWriting(item)) this.WriteObject(writer, item);
			}
		}

		private static bool IsWriting(object value)
		{
			if(writing == null) return false;
			foreach(object written in writing) if(ReferenceEquals(written, value)) return true;
			return false;
		}

		#endregion

		#region Reading

		/// <summary>
		/// Reads an object from the &lt;element&gt; the reader is on.
		/// </summary>
		public object ReadObject(XmlReader reader)
		{
			return this.ReadObject(reader, null);
		}

		/// <summary>
		/// Reads the &lt;element&gt; the reader is on into the given object when it is of the stored type, else into a
		/// new object.
		/// </summary>
		public object ReadObject(XmlReader reader, object target)
		{
			reader.MoveToContent();
			if(reader.NodeType != XmlNodeType.Element || reader.LocalName != ElementName)
				throw new XmlRepositoryException("Expected <" + ElementName + "> but found <" + reader.LocalName + ">");

			string typeName = reader.GetAttribute(TypeAttributeName);
			Type type = typeName == null ? null : Type.GetType(typeName, false);
			if(type == null) throw new XmlRepositoryException("Unknown type \"" + typeName + "\" in <" + ElementName + ">");

			string version = reader.GetAttribute(VersionName);
			object value = target != null && target.GetType() == type ? target : Activator.CreateInstance(type, true);

			IXmlSerializable serializable = value as IXmlSerializable;
			if(serializable != null) serializable.ReadXml(reader);
			else this.ReadElements(reader, value);

			if(version != null) this.SetRevision(value, int.Parse(version, NumberFormat));
			return value;
		}

		/// <summary>
		/// Reads the members of an object (and the items of a list) from the element the reader is on.
		/// </summary>
		public void ReadElements(XmlReader reader, object parent)
		{
			IList list = parent as IList;
			this.ReadElements(reader, parent, list == null ? null : new XmlItemReadHandler(delegate(object item) { list.Add(item); }));
		}

		/// <summary>
		/// Reads the members of an object from the element the reader is on, handing each item to addItem.
		/// </summary>
		public void ReadElements(XmlReader reader, object parent, XmlItemReadHandler addItem)
		{
			Hashtable elements = new Hashtable();
			foreach(PersistentElement element in this.GetPersistentElements(parent)) elements[element.NameInXml] = element;

			reader.MoveToContent();
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if(empty) return;

			reader.MoveToContent();
			while(reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
			{
				if(reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
				}
				else if(reader.LocalName == ElementName)
				{
					object item = this.ReadObject(reader);
					if(addItem == null) throw new XmlRepositoryException(parent.GetType().FullName + " holds no items");
					addItem(item);
				}
				else
				{
					PersistentElement element = (PersistentElement) elements[reader.LocalName];
					if(element == null) reader.Skip();
					else this.ReadElement(reader, element);
				}
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		private void ReadElement(XmlReader reader, PersistentElement element)
		{
			if(IsText(element.Type))
			{
				string text = reader.ReadElementContentAsString();
				element.Value = this.FromText(text, element.Type);
				element.Found = true;
				return;
			}

			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if(empty) return;
			reader.MoveToContent();
			if(reader.NodeType == XmlNodeType.Element)
			{
				object existing = element.CanWrite ? null : element.Value;
				object value = this.ReadObject(reader, existing);
				if(element.CanWrite) element.Value = value;
				element.Found = true;
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		private void SetRevision(object value, int revision)
		{
			IPersistentElements persistent = value as IPersistentElements;
			if(persistent == null || persistent.PersistentElements == null) return;
			foreach(PersistentElement element in persistent.PersistentElements.Values) element.SetRevision(revision);
		}

		#endregion

		#region Persistent elements

		/// <summary>
		/// Gets the members of an object that are stored, and records them in its PersistentElements.
		/// </summary>
		public PersistentElement[] GetPersistentElements(object parent)
		{
			ArrayList found = new ArrayList();
			IPersistentElements persistent = parent as IPersistentElements;
			string[] order = persistent != null ? persistent.ElementOrder : null;
			if(order != null)
			{
				foreach(string name in order)
				{
					MemberInfo member = FindMember(parent.GetType(), name);
					if(member == null) continue;
					PersistentElement element = member is PropertyInfo
						? new PersistentElement(parent, (PropertyInfo) member)
						: new PersistentElement(parent, (FieldInfo) member);
					if(element.Type == typeof(XmlRepository)) continue;
					found.Add(element);
				}
			}
			else
			{
				foreach(PropertyInfo property in parent.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if(!IsStoredByDefault(property, parent)) continue;
					found.Add(new PersistentElement(parent, property));
				}
			}

			if(persistent != null)
			{
				Hashtable table = new Hashtable();
				foreach(PersistentElement element in found) table[element.Name] = element;
				persistent.PersistentElements = table;
			}
			return (PersistentElement[]) found.ToArray(typeof(PersistentElement));
		}

		private static bool IsStoredByDefault(PropertyInfo property, object parent)
		{
			if(!property.CanRead || property.GetGetMethod() == null || property.GetIndexParameters().Length != 0) return false;
			Type declaring = property.DeclaringType;
			if(declaring == typeof(BindingSource) || declaring == typeof(BindingList)) return false;
			if(declaring.Namespace != null && declaring.Namespace.StartsWith("System")) return false;
			if(property.Name == "PersistentElements" || property.Name == "Version") return false;
			if(property.IsDefined(typeof(XmlIgnoreAttribute), true) || property.IsDefined(typeof(ObsoleteAttribute), true)) return false;
			if(property.PropertyType.IsArray || property.PropertyType == typeof(XmlRepository)) return false;

			bool writable = property.CanWrite && property.GetSetMethod() != null;
			if(writable) return true;
			// read-only: only objects of the application, read back in place
			if(IsText(property.PropertyType)) return false;
			string ns = property.PropertyType.Namespace;
			return ns == null || !ns.StartsWith("System");
		}

		private static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			for(Type t = type; t != null; t = t.BaseType)
			{
				foreach(PropertyInfo property in t.GetProperties(flags))
				{
					if(property.Name == name && property.GetIndexParameters().Length == 0) return property;
				}
				FieldInfo field = t.GetField(name, flags);
				if(field != null) return field;
			}
			return null;
		}

		#endregion

		#region Values as text

		private static bool IsText(Type type)
		{
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
				|| type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
				|| type == typeof(ICoord3D) || type == typeof(Coord3D) || type == typeof(ICoord2D) || type == typeof(Coord2D);
		}

		private string ToText(object value)
		{
			ICoord3D coord3 = value as ICoord3D;
			if(coord3 != null)
				return coord3.X.ToString("R", NumberFormat) + Separator + coord3.Y.ToString("R", NumberFormat) + Separator + coord3.Z.ToString("R", NumberFormat);
			ICoord2D coord2 = value as ICoord2D;
			if(coord2 != null)
				return coord2.X.ToString("R", NumberFormat) + Separator + coord2.Y.ToString("R", NumberFormat);
			if(value is DateTime) return ((DateTime) value).ToString("o", NumberFormat);
			if(value is double) return ((double) value).ToString("R", NumberFormat);
			if(value is float) return ((float) value).ToString("R", NumberFormat);
			if(value is bool) return XmlConvert.ToString((bool) value);
			return Convert.ToString(value, NumberFormat);
		}

		private object FromText(string text, Type type)
		{
			if(type.IsEnum) return Enum.Parse(type, text);
			if(type == typeof(ICoord3D) || type == typeof(Coord3D))
			{
				string[] parts = text.Split(new string[] { Separator }, StringSplitOptions.None);
				if(parts.Length != 3) throw new XmlRepositoryException("Not a 3D coordinate: \"" + text + "\"");
				return new Coord3D(double.Parse(parts[0], NumberFormat), double.Parse(parts[1], NumberFormat), double.Parse(parts[2], NumberFormat));
			}
			if(type == typeof(ICoord2D) || type == typeof(Coord2D))
			{
				string[] parts = text.Split(new string[] { Separator }, StringSplitOptions.None);
				if(parts.Length != 2) throw new XmlRepositoryException("Not a 2D coordinate: \"" + text + "\"");
				return new Coord2D(double.Parse(parts[0], NumberFormat), double.Parse(parts[1], NumberFormat));
			}
			if(type == typeof(DateTime)) return DateTime.Parse(text, NumberFormat, System.Globalization.DateTimeStyles.RoundtripKind);
			if(type == typeof(TimeSpan)) return TimeSpan.Parse(text, NumberFormat);
			if(type == typeof(Guid)) return new Guid(text);
			if(type == typeof(bool)) return XmlConvert.ToBoolean(text);
			return Convert.ChangeType(text, type, NumberFormat);
		}

		#endregion
	}

	public partial class XmlRepositoryException
	{
		public XmlRepositoryException(string message) : base(message)
		{
		}
	}
}

// Stand-in for the maker's package-descriptor library (Telrevex.XmlPackageProcessor): loads a
// package descriptor XML file into the PackageElement model and validates it against a schema.
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Reads a package descriptor file into a <see cref="PackageElement"/>.
	/// </summary>
	public class PackageProcessor
	{
		private string file;
		private string schema;
		private PackageElement package;

		/// <summary>Gets or sets the path of the descriptor file.</summary>
		public string File
		{
			get { return file; }
			set { file = value; }
		}

		/// <summary>Gets or sets the path of the schema the descriptor follows.</summary>
		public string Schema
		{
			get { return schema; }
			set { schema = value; }
		}

		/// <summary>Gets the package read by LoadFromFile.</summary>
		public PackageElement Package
		{
			get { return package; }
		}

		/// <summary>
		/// Reads File into Package. Throws when the file is missing, is not XML or has no Package root.
		/// </summary>
		public void LoadFromFile()
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			using (FileStream stream = System.IO.File.OpenRead(file))
				doc.Load(stream);
			if (doc.DocumentElement.Name != "Package")
				throw new XmlException("The root element of " + file + " is not Package");
			package = new PackageElement(doc.DocumentElement);
		}

		/// <summary>
		/// True when the descriptor file is valid against the schema file; false when it is not, or
		/// when either file cannot be read.
		/// </summary>
		public static bool ValidateDescriptor(string xmlFile, string schemaFile)
		{
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.ValidationType = ValidationType.Schema;
				settings.XmlResolver = null;
				using (FileStream xsd = System.IO.File.OpenRead(schemaFile))
					settings.Schemas.Add(XmlSchema.Read(xsd, null));
				using (FileStream xml = System.IO.File.OpenRead(xmlFile))
				using (XmlReader reader = XmlReader.Create(xml, settings))
					while (reader.Read())
					{
					}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>The attribute's value, or null when the element does not carry it.</summary>
		internal static string Attribute(XmlElement e, string name)
		{
			return e.HasAttribute(name) ? e.GetAttribute(name) : null;
		}

		/// <summary>The attribute as a language code.</summary>
		internal static Language Lang(XmlElement e, string name)
		{
			return new Language(Attribute(e, name));
		}

		/// <summary>True when the attribute is "true" or "1".</summary>
		internal static bool Flag(XmlElement e, string name)
		{
			string v = Attribute(e, name);
			return v != null && XmlConvert.ToBoolean(v);
		}

		/// <summary>The attribute parsed as a member name or a number of the enum.</summary>
		internal static object Code(Type enumType, XmlElement e)
		{
			return Enum.Parse(enumType, e.GetAttribute("type").Trim(), true);
		}

		/// <summary>The direct child elements of the given name.</summary>
		internal static XmlElement[] Children(XmlElement e, string name)
		{
			XmlNodeList nodes = e.SelectNodes(name);
			XmlElement[] result = new XmlElement[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
				result[i] = (XmlElement)nodes[i];
			return result;
		}
	}
}

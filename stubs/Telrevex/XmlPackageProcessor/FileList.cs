// Stand-in for the maker's package-descriptor library (Telrevex.XmlPackageProcessor): the file
// lists of a package descriptor.
using System;
using System.Collections;
using System.Xml;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Files: child elements Installers, Licenses, Readmes and Externals, each a file list; a list
	/// that is absent is null.
	/// </summary>
	[Serializable]
	public class FilesElement
	{
		private FileList installers;
		private FileList licenses;
		private FileList readmes;
		private FileList externals;

		internal FilesElement(XmlElement e)
		{
			installers = FileList.Read(e["Installers"], FileListType.DEPLOYABLE);
			licenses = FileList.Read(e["Licenses"], FileListType.LICENSE);
			readmes = FileList.Read(e["Readmes"], FileListType.README);
			externals = FileList.Read(e["Externals"], FileListType.EXTERNALS);
		}

		/// <summary>Gets the installer files.</summary>
		public FileList Installers { get { return installers; } }
		/// <summary>Gets the licence files, one a language.</summary>
		public FileList Licenses { get { return licenses; } }
		/// <summary>Gets the readme files, one a language.</summary>
		public FileList Readmes { get { return readmes; } }
		/// <summary>Gets the files the detection rules use.</summary>
		public FileList Externals { get { return externals; } }
	}

	/// <summary>
	/// A list of files: attribute default, child elements File.
	/// </summary>
	[Serializable]
	public class FileList : IEnumerable
	{
		private FileListType type;
		private ArrayList files = new ArrayList();
		private Language defaultLanguage;

		/// <summary>Creates an empty list of the given kind.</summary>
		public FileList(FileListType type)
		{
			this.type = type;
		}

		/// <summary>The list read from the element, null when the element is null.</summary>
		internal static FileList Read(XmlElement e, FileListType type)
		{
			if (e == null)
				return null;
			FileList list = new FileList(type);
			list.defaultLanguage = PackageProcessor.Lang(e, "default");
			foreach (XmlElement f in PackageProcessor.Children(e, "File"))
				list.files.Add(new FileElement(f));
			return list;
		}

		/// <summary>Gets the kind of list.</summary>
		public FileListType Type { get { return type; } }

		/// <summary>Gets the number of files.</summary>
		public int Count { get { return files.Count; } }

		/// <summary>Gets or sets a file; setting the index Count adds the file at the end.</summary>
		public FileElement this[int i]
		{
			get { return (FileElement)files[i]; }
			set
			{
				if (i == files.Count)
					files.Add(value);
				else
					files[i] = value;
			}
		}

		/// <summary>Gets or sets the language used when the user's has no file.</summary>
		public Language Default
		{
			get { return defaultLanguage; }
			set { defaultLanguage = value; }
		}

		/// <summary>Enumerates the files.</summary>
		public IEnumerator GetEnumerator()
		{
			return files.GetEnumerator();
		}
	}

	/// <summary>
	/// File: attributes id (language), name (relative to the descriptor folder), crc (SHA-1 in
	/// hex) and size (bytes).
	/// </summary>
	[Serializable]
	public class FileElement
	{
		private string name;
		private string crc;
		private long size;
		private Language id;

		internal FileElement(XmlElement e)
		{
			name = PackageProcessor.Attribute(e, "name");
			crc = PackageProcessor.Attribute(e, "crc");
			size = e.HasAttribute("size") ? XmlConvert.ToInt64(e.GetAttribute("size")) : 0;
			id = PackageProcessor.Lang(e, "id");
		}

		/// <summary>Gets or sets the file name.</summary>
		public string Name { get { return name; } set { name = value; } }
		/// <summary>Gets the SHA-1 of the file in hex.</summary>
		public string CRC { get { return crc; } }
		/// <summary>Gets the size in bytes.</summary>
		public long Size { get { return size; } }
		/// <summary>Gets the language of the file.</summary>
		public Language Id { get { return id; } }
	}

	/// <summary>
	/// ExtrasImages: attribute default, child elements File.
	/// </summary>
	[Serializable]
	public class ExtrasImagesElement
	{
		private FileList images;

		internal ExtrasImagesElement(XmlElement e)
		{
			images = FileList.Read(e, FileListType.EXTERNALS);
		}

		/// <summary>Gets the language of the images used when the user's has none.</summary>
		public Language Default { get { return images.Default; } }

		/// <summary>Gets the image files.</summary>
		public FileElement[] ImageFiles
		{
			get
			{
				FileElement[] result = new FileElement[images.Count];
				for (int i = 0; i < result.Length; i++)
					result[i] = images[i];
				return result;
			}
		}
	}
}

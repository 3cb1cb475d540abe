// Stand-in for the maker's package-descriptor library (Telrevex.XmlPackageProcessor): where a
// package descriptor says the installed version is read.
using System;
using System.Xml;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// DetectVersion: attribute type, child elements DetectFileVersion (attribute redirect; the
	/// file path as text), DetectInfVersion (the PnP id as text) and DetectRegistryVersion
	/// (attributes redirect, key, valueName).
	/// </summary>
	[Serializable]
	public class DetectVersionElement
	{
		private DetectVersionType type;
		private DetectFileVersionElement[] files;
		private DetectInfVersionElement[] infs;
		private DetectRegistryVersionElement[] registry;

		internal DetectVersionElement(XmlElement e)
		{
			type = (DetectVersionType)PackageProcessor.Code(typeof(DetectVersionType), e);
			XmlElement[] list = PackageProcessor.Children(e, "DetectFileVersion");
			files = new DetectFileVersionElement[list.Length];
			for (int i = 0; i < list.Length; i++)
				files[i] = new DetectFileVersionElement(list[i]);
			list = PackageProcessor.Children(e, "DetectInfVersion");
			infs = new DetectInfVersionElement[list.Length];
			for (int i = 0; i < list.Length; i++)
				infs[i] = new DetectInfVersionElement(list[i]);
			list = PackageProcessor.Children(e, "DetectRegistryVersion");
			registry = new DetectRegistryVersionElement[list.Length];
			for (int i = 0; i < list.Length; i++)
				registry[i] = new DetectRegistryVersionElement(list[i]);
		}

		/// <summary>Gets which of the lists applies.</summary>
		public DetectVersionType Type { get { return type; } }
		/// <summary>Gets the files whose version is the installed version.</summary>
		public DetectFileVersionElement[] DetectFileVersion { get { return files; } }
		/// <summary>Gets the devices whose driver version is the installed version.</summary>
		public DetectInfVersionElement[] DetectInfVersion { get { return infs; } }
		/// <summary>Gets the registry values that hold the installed version.</summary>
		public DetectRegistryVersionElement[] DetectRegistryVersion { get { return registry; } }
	}

	/// <summary>
	/// A file whose version is the installed version.
	/// </summary>
	[Serializable]
	public class DetectFileVersionElement
	{
		private bool redirect;
		private string filePath;
		private string version;

		internal DetectFileVersionElement(XmlElement e)
		{
			redirect = PackageProcessor.Flag(e, "redirect");
			filePath = e.InnerText.Trim();
		}

		/// <summary>Gets whether the path is read through the 32-bit file-system view.</summary>
		public bool Redirect { get { return redirect; } }
		/// <summary>Gets the file path.</summary>
		public string FilePath { get { return filePath; } }
		/// <summary>Gets or sets the version found.</summary>
		public string Version { get { return version; } set { version = value; } }
	}

	/// <summary>
	/// A device whose driver version is the installed version.
	/// </summary>
	[Serializable]
	public class DetectInfVersionElement
	{
		private string pnpId;
		private string version;

		internal DetectInfVersionElement(XmlElement e)
		{
			pnpId = e.InnerText.Trim();
		}

		/// <summary>Gets the PnP id of the device.</summary>
		public string PnPID { get { return pnpId; } }
		/// <summary>Gets or sets the version found.</summary>
		public string Version { get { return version; } set { version = value; } }
	}

	/// <summary>
	/// A registry value that holds the installed version.
	/// </summary>
	[Serializable]
	public class DetectRegistryVersionElement
	{
		private bool redirect;
		private string key;
		private string valueName;
		private string version;

		internal DetectRegistryVersionElement(XmlElement e)
		{
			redirect = PackageProcessor.Flag(e, "redirect");
			key = PackageProcessor.Attribute(e, "key");
			valueName = PackageProcessor.Attribute(e, "valueName");
		}

		/// <summary>Gets whether the key is read through the 32-bit registry view.</summary>
		public bool Redirect { get { return redirect; } }
		/// <summary>Gets the key path.</summary>
		public string Key { get { return key; } }
		/// <summary>Gets the value name.</summary>
		public string ValueName { get { return valueName; } }
		/// <summary>Gets or sets the version found.</summary>
		public string Version { get { return version; } set { version = value; } }
	}
}

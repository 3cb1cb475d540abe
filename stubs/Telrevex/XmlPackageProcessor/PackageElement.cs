// Stand-in for the maker's package-descriptor library (Telrevex.XmlPackageProcessor): the element
// model of a package descriptor, read from the XML elements of the same names.
using System;
using System.Xml;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// The Package root of a descriptor: attributes id, name, version, PCDDescriptorVersion, hide;
	/// child elements Title, Summary, Url, Severity, SeverityOverride, Reboot, Files, ExtrasImages,
	/// Install, ExtractCommand, DetectVersion, DiskSpaceNeeded. The optional ones are null when absent.
	/// </summary>
	[Serializable]
	public class PackageElement
	{
		private string id;
		private string name;
		private string version;
		private string pcdDescriptorVersion;
		private bool hide;
		/// <summary>True for descriptors of the 2.29 schema family, set by the loader.</summary>
		public bool compatiblePackage;
		private DescListElement title;
		private DescListElement summary;
		private DescListElement url;
		private SeverityElement severity;
		private SeverityOverrideElement severityOverride;
		private RebootElement reboot;
		private FilesElement files;
		private ExtrasImagesElement extrasImages;
		private InstallElement install;
		private ExtractCommandElement extractCommand;
		private DetectVersionElement detectVersion;
		private DiskSpaceNeededElement diskSpaceNeeded;

		internal PackageElement(XmlElement e)
		{
			id = PackageProcessor.Attribute(e, "id");
			name = PackageProcessor.Attribute(e, "name");
			version = PackageProcessor.Attribute(e, "version");
			pcdDescriptorVersion = PackageProcessor.Attribute(e, "PCDDescriptorVersion");
			hide = PackageProcessor.Flag(e, "hide");
			if (e["Title"] != null) title = new DescListElement(e["Title"]);
			if (e["Summary"] != null) summary = new DescListElement(e["Summary"]);
			if (e["Url"] != null) url = new DescListElement(e["Url"]);
			if (e["Severity"] != null) severity = new SeverityElement(e["Severity"]);
			if (e["SeverityOverride"] != null) severityOverride = new SeverityOverrideElement(e["SeverityOverride"]);
			if (e["Reboot"] != null) reboot = new RebootElement(e["Reboot"]);
			if (e["Files"] != null) files = new FilesElement(e["Files"]);
			if (e["ExtrasImages"] != null) extrasImages = new ExtrasImagesElement(e["ExtrasImages"]);
			if (e["Install"] != null) install = new InstallElement(e["Install"]);
			if (e["ExtractCommand"] != null) extractCommand = new ExtractCommandElement(e["ExtractCommand"]);
			if (e["DetectVersion"] != null) detectVersion = new DetectVersionElement(e["DetectVersion"]);
			if (e["DiskSpaceNeeded"] != null) diskSpaceNeeded = new DiskSpaceNeededElement(e["DiskSpaceNeeded"]);
		}

		/// <summary>Gets the package id.</summary>
		public string Id { get { return id; } }
		/// <summary>Gets the package name, shared by the versions of one package.</summary>
		public string Name { get { return name; } }
		/// <summary>Gets the package version.</summary>
		public string Version { get { return version; } }
		/// <summary>Gets the descriptor format version: 200, 229, 230 or 230X.</summary>
		public string PCDDescriptorVersion { get { return pcdDescriptorVersion; } }
		/// <summary>Gets whether the package is hidden from the user.</summary>
		public bool Hide { get { return hide; } }
		/// <summary>Gets the titles.</summary>
		public DescListElement Title { get { return title; } }
		/// <summary>Gets the summaries.</summary>
		public DescListElement Summary { get { return summary; } }
		/// <summary>Gets the web addresses.</summary>
		public DescListElement Url { get { return url; } }
		/// <summary>Gets or sets the severity.</summary>
		public SeverityElement Severity { get { return severity; } set { severity = value; } }
		/// <summary>Gets the severity that applies when the SeverityOverride rules hold.</summary>
		public SeverityOverrideElement SeverityOverride { get { return severityOverride; } }
		/// <summary>Gets the reboot behaviour.</summary>
		public RebootElement Reboot { get { return reboot; } }
		/// <summary>Gets the file lists.</summary>
		public FilesElement Files { get { return files; } }
		/// <summary>Gets the extra image files.</summary>
		public ExtrasImagesElement ExtrasImages { get { return extrasImages; } }
		/// <summary>Gets the install instructions.</summary>
		public InstallElement Install { get { return install; } }
		/// <summary>Gets the command that unpacks the installer.</summary>
		public ExtractCommandElement ExtractCommand { get { return extractCommand; } }
		/// <summary>Gets where the installed version is read.</summary>
		public DetectVersionElement DetectVersion { get { return detectVersion; } }
		/// <summary>Gets the disk space the package needs.</summary>
		public DiskSpaceNeededElement DiskSpaceNeeded { get { return diskSpaceNeeded; } }
	}

	/// <summary>
	/// Title, Summary or Url: attribute default, child elements Desc with attribute id and the text.
	/// </summary>
	[Serializable]
	public class DescListElement
	{
		private DescElement[] descs;
		private Language defaultLanguage;

		internal DescListElement(XmlElement e)
		{
			defaultLanguage = PackageProcessor.Lang(e, "default");
			XmlElement[] list = PackageProcessor.Children(e, "Desc");
			descs = new DescElement[list.Length];
			for (int i = 0; i < list.Length; i++)
				descs[i] = new DescElement(list[i]);
		}

		/// <summary>Gets the texts, one a language.</summary>
		public DescElement[] Descs { get { return descs; } }
		/// <summary>Gets the language used when the user's has no text.</summary>
		public Language Default { get { return defaultLanguage; } }
	}

	/// <summary>
	/// One title, summary or address.
	/// </summary>
	[Serializable]
	public class DescElement
	{
		private Language id;
		private string desc;

		internal DescElement(XmlElement e)
		{
			id = PackageProcessor.Lang(e, "id");
			desc = e.InnerText;
		}

		/// <summary>Gets the language, "*" for any.</summary>
		public Language Id { get { return id; } }
		/// <summary>Gets the text.</summary>
		public string Desc { get { return desc; } }
		/// <summary>Gets the text, as titles name it.</summary>
		public string Value { get { return desc; } }
	}

	/// <summary>
	/// Severity: attribute type.
	/// </summary>
	[Serializable]
	public class SeverityElement
	{
		private SeverityType type;

		internal SeverityElement(XmlElement e)
		{
			type = (SeverityType)PackageProcessor.Code(typeof(SeverityType), e);
		}

		/// <summary>Gets or sets the severity.</summary>
		public SeverityType Type { get { return type; } set { type = value; } }
	}

	/// <summary>
	/// SeverityOverride: attribute type, and the rules under which it replaces the severity.
	/// </summary>
	[Serializable]
	public class SeverityOverrideElement
	{
		private SeverityType type;

		internal SeverityOverrideElement(XmlElement e)
		{
			type = (SeverityType)PackageProcessor.Code(typeof(SeverityType), e);
		}

		/// <summary>Gets the severity that replaces the package's.</summary>
		public SeverityType Type { get { return type; } }
	}

	/// <summary>
	/// Reboot: attribute type.
	/// </summary>
	[Serializable]
	public class RebootElement
	{
		private RebootType type;

		internal RebootElement(XmlElement e)
		{
			type = (RebootType)PackageProcessor.Code(typeof(RebootType), e);
		}

		/// <summary>Gets the reboot behaviour.</summary>
		public RebootType Type { get { return type; } }
	}

	/// <summary>
	/// Install: attributes type, rc (the installer's success code) and default; child elements
	/// Cmdline (attributes id, userContext; the command as text) for COMMAND and SHELL, INFCmd
	/// (attributes id, INFfile, MFG; child elements DeviceDesc) for INF.
	/// </summary>
	[Serializable]
	public class InstallElement
	{
		private InstallType type;
		private int rc;
		private Language defaultLanguage;
		private CmdlineElement[] cmdline;
		private INFCmdElement[] infCmd;

		internal InstallElement(XmlElement e)
		{
			type = (InstallType)PackageProcessor.Code(typeof(InstallType), e);
			rc = e.HasAttribute("rc") ? XmlConvert.ToInt32(e.GetAttribute("rc")) : 0;
			defaultLanguage = PackageProcessor.Lang(e, "default");
			XmlElement[] list = PackageProcessor.Children(e, "Cmdline");
			cmdline = new CmdlineElement[list.Length];
			for (int i = 0; i < list.Length; i++)
				cmdline[i] = new CmdlineElement(list[i]);
			list = PackageProcessor.Children(e, "INFCmd");
			infCmd = new INFCmdElement[list.Length];
			for (int i = 0; i < list.Length; i++)
				infCmd[i] = new INFCmdElement(list[i]);
		}

		/// <summary>Gets how the package is installed.</summary>
		public InstallType Type { get { return type; } }
		/// <summary>Gets the return code of a successful install.</summary>
		public int RC { get { return rc; } }
		/// <summary>Gets the language of the command used when the user's has none.</summary>
		public Language Default { get { return defaultLanguage; } }
		/// <summary>Gets the install commands, one a language.</summary>
		public CmdlineElement[] Cmdline { get { return cmdline; } }
		/// <summary>Gets the driver installs, one a language.</summary>
		public INFCmdElement[] INFCmd { get { return infCmd; } }
	}

	/// <summary>
	/// One install command.
	/// </summary>
	[Serializable]
	public class CmdlineElement
	{
		private Language id;
		private string command;
		private bool userContext;

		internal CmdlineElement(XmlElement e)
		{
			id = PackageProcessor.Lang(e, "id");
			command = e.InnerText.Trim();
			userContext = PackageProcessor.Flag(e, "userContext");
		}

		/// <summary>Gets the language.</summary>
		public Language Id { get { return id; } }
		/// <summary>Gets the command line.</summary>
		public string Commad { get { return command; } }
		/// <summary>Gets whether the command runs as the user rather than elevated.</summary>
		public bool UserContext { get { return userContext; } }
	}

	/// <summary>
	/// One driver install.
	/// </summary>
	[Serializable]
	public class INFCmdElement
	{
		private Language id;
		private string infFile;
		private string mfg;
		private string[] deviceDesc;

		internal INFCmdElement(XmlElement e)
		{
			id = PackageProcessor.Lang(e, "id");
			infFile = PackageProcessor.Attribute(e, "INFfile");
			mfg = PackageProcessor.Attribute(e, "MFG");
			XmlElement[] list = PackageProcessor.Children(e, "DeviceDesc");
			deviceDesc = new string[list.Length];
			for (int i = 0; i < list.Length; i++)
				deviceDesc[i] = list[i].InnerText;
		}

		/// <summary>Gets the language.</summary>
		public Language Id { get { return id; } }
		/// <summary>Gets the INF file.</summary>
		public string INFfile { get { return infFile; } }
		/// <summary>Gets the manufacturer named in the INF file.</summary>
		public string MFG { get { return mfg; } }
		/// <summary>Gets the device descriptions the driver is for.</summary>
		public string[] DeviceDesc { get { return deviceDesc; } }
	}

	/// <summary>
	/// ExtractCommand: the command as text.
	/// </summary>
	[Serializable]
	public class ExtractCommandElement
	{
		private string command;

		internal ExtractCommandElement(XmlElement e)
		{
			command = e.InnerText.Trim();
		}

		/// <summary>Gets the command that unpacks the installer.</summary>
		public string Command { get { return command; } }
	}

	/// <summary>
	/// DiskSpaceNeeded: the bytes as text.
	/// </summary>
	[Serializable]
	public class DiskSpaceNeededElement
	{
		private long space;

		internal DiskSpaceNeededElement(XmlElement e)
		{
			space = XmlConvert.ToInt64(e.InnerText.Trim());
		}

		/// <summary>Gets the bytes needed.</summary>
		public long Space { get { return space; } }
	}
}

// Stand-in for the maker's package-descriptor library (Telrevex.XmlPackageProcessor): the value
// types of the descriptor model, written from their callers.
using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// How a package is installed (Install/@type). SETUP is another name for COMMAND and DEVICE for INF.
	/// </summary>
	[Serializable]
	public enum InstallType
	{
		COMMAND = 0, SETUP = 0, SHELL = 1, INF = 2, DEVICE = 2
	}

	/// <summary>
	/// What a package asks of the machine around its install (Reboot/@type, a code or a name).
	/// The command line's -includerebootpackages digits are these codes (1 forced, 3 required,
	/// 4 shutdown) and it compares the first name of each value, so the first name stays first.
	/// </summary>
	[Serializable]
	public enum RebootType
	{
		/// <summary>No reboot.</summary>
		Default = 0, NO = 0,
		/// <summary>The installer reboots the machine by itself.</summary>
		RebootForced = 1, FORCE_IPL = 1, FORCED_REBOOT = 1,
		/// <summary>A reboot is wanted before the install.</summary>
		PRE = 2,
		/// <summary>A reboot is needed after the install.</summary>
		RebootRequired = 3, IPL = 3, Immediately = 3,
		/// <summary>The installer shuts the machine down.</summary>
		Shutdown = 4, FORCED_SHUTDOWN = 4,
		/// <summary>The reboot is part of the install.</summary>
		INSTALL = 5,
		/// <summary>Not known.</summary>
		UNDEFINED = 6
	}

	/// <summary>
	/// Severity of a package (Severity/@type, a code or a name); a lower code is more urgent.
	/// </summary>
	[Serializable]
	public enum SeverityType
	{
		Critical = 1, Optional = 3, Starter = 4, Extra = 9
	}

	/// <summary>
	/// Kind of a file list.
	/// </summary>
	[Serializable]
	public enum FileListType
	{
		DEPLOYABLE, EXTERNALS, LICENSE, README
	}

	/// <summary>
	/// Where the installed version of a package is read (DetectVersion/@type).
	/// </summary>
	[Serializable]
	public enum DetectVersionType
	{
		FILE, INF, REGISTRY
	}

	/// <summary>
	/// A language code of a descriptor entry, such as "EN", or "*" for any language.
	/// </summary>
	[Serializable]
	public struct Language
	{
		private string code;

		internal Language(string code)
		{
			this.code = code;
		}

		/// <summary>True when both codes are equal, ignoring case.</summary>
		public static bool operator ==(Language a, Language b)
		{
			return String.Compare(a.ToString(), b.ToString(), true) == 0;
		}

		/// <summary>True when the codes differ.</summary>
		public static bool operator !=(Language a, Language b)
		{
			return !(a == b);
		}

		/// <summary>Same as ==.</summary>
		public override bool Equals(object o)
		{
			return o is Language && this == (Language)o;
		}

		/// <summary>Hash of the upper-case code.</summary>
		public override int GetHashCode()
		{
			return ToString().ToUpper().GetHashCode();
		}

		/// <summary>The code, empty when the entry has none.</summary>
		public override string ToString()
		{
			return code == null ? "" : code;
		}
	}
}

using System;
using Rendavan.Egather;

namespace Rendavan.Gur
{
	/// <summary>
	/// Evaluates the rules that are answered from the system inventory: BIOS, embedded controller,
	/// operating system and its language, devices, disks, drivers, installed programs, the system
	/// model and vendor, and the CPU. A rule given a list of values is true when any of them
	/// matches; a fact the inventory does not hold matches nothing.
	/// </summary>
	public class EgatherDetectionMethods
	{
		private EgatherParser parser;

		public EgatherDetectionMethods(EgatherParser parser)
		{
			this.parser = parser;
		}

		/// <summary>
		/// True when one of the product codes is among the installed programs, ignoring case.
		/// </summary>
		public bool EvalAddRemovePrograms(string[] productCodes)
		{
			return AnyEqual(productCodes, parser.AddRemoveProgramsProductCodes);
		}

		/// <summary>
		/// True when the BIOS version matches one of the level patterns.
		/// </summary>
		public bool EvalBiosByLevel(string[] levels)
		{
			return AnyLevel(levels, parser.Bios);
		}

		/// <summary>
		/// True when the BIOS release date (mm/dd/yyyy) matches one of the date patterns. A date is
		/// written yyyy-mm-dd and compared with the version pattern forms: "d", "d^" (that day or
		/// later), "^d" (that day or earlier), "a^b".
		/// </summary>
		public bool EvalBiosDate(string[] dates)
		{
			string[] parts = (parser.BiosDate == null ? "" : parser.BiosDate).Split('/');
			if (parts.Length != 3 || dates == null)
				return false;
			string biosDate = parts[2] + "." + parts[0] + "." + parts[1];
			foreach (string date in dates)
				if (date != null && date.Length > 0 && LevelVersionParser.parseVersion(date.Replace('-', '.'), biosDate))
					return true;
			return false;
		}

		public bool EvalDriverByFileByLevel(string file, string level, string mid)
		{
			return EvalDriver(file, null, level, null);
		}

		public bool EvalDriverByFileByVersion(string file, string version, string mid)
		{
			return EvalDriver(file, null, null, version);
		}

		public bool EvalDriverByServiceNameByLevel(string serviceName, string level, string mid)
		{
			return EvalDriver(null, serviceName, level, null);
		}

		public bool EvalDriverByServiceNameByVersion(string serviceName, string version, string mid)
		{
			return EvalDriver(null, serviceName, null, version);
		}

		/// <summary>
		/// True when a driver whose file name (or service name) is the given one has a version
		/// that matches the level or version pattern.
		/// </summary>
		private bool EvalDriver(string file, string serviceName, string level, string version)
		{
			if (file != null)
				file = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
			foreach (EgatherParser.DriverInformation driver in parser.DriverInfo)
			{
				bool named = file != null
					? driver.DriverPath != null && driver.DriverPath.Substring(driver.DriverPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1).ToLower() == file.ToLower()
					: driver.ServiceName != null && driver.ServiceName.ToLower() == serviceName.ToLower();
				if (named && driver.ServiceVersion != null && Matches(level, version, driver.ServiceVersion))
					return true;
			}
			return false;
		}

		public bool EvalEmbeddedControllerVersionByLevel(string[] levels)
		{
			return AnyLevel(levels, parser.EmbededControllerVersion);
		}

		public bool EvalEmbeddedControllerVersionByVersion(string[] versions)
		{
			string ec = parser.EmbededControllerVersion;
			if (ec == null || versions == null)
				return false;
			foreach (string version in versions)
				if (version != null && Matches(null, version, ec))
					return true;
			return false;
		}

		/// <summary>
		/// True when a disk whose model matches the model pattern has firmware of that version.
		/// </summary>
		public bool EvalHDDByVersion(string model, string version)
		{
			return EvalHDD(model, null, version);
		}

		/// <summary>
		/// True when a disk whose model matches the model pattern has firmware of that level.
		/// </summary>
		public bool EvalHDDByLevel(string model, string level)
		{
			return EvalHDD(model, level, null);
		}

		private bool EvalHDD(string model, string level, string version)
		{
			string[] models = parser.HDDModel;
			string[] firmwares = parser.HDDFirmware;
			if (models == null || firmwares == null)
				return false;
			for (int i = 0; i < models.Length && i < firmwares.Length; i++)
				if (LevelVersionParser.parseLevel(model, models[i]) && Matches(level, version, firmwares[i]))
					return true;
			return false;
		}

		public bool EvalOs(string[] oss)
		{
			return AnyLevel(oss, parser.OS);
		}

		public bool EvalOsLangs(string[] languages)
		{
			string osLanguage = parser.OSLanguage;
			if (osLanguage == null || languages == null)
				return false;
			foreach (string language in languages)
				if (language != null && LevelVersionParser.parseOsLang(language, osLanguage))
					return true;
			return false;
		}

		/// <summary>
		/// True when one of the ID patterns matches a hardware or compatible ID of a device.
		/// </summary>
		public bool EvalPnPID(string[] pnpIDs)
		{
			foreach (string id in parser.PnPIDs)
				if (AnyLevel(pnpIDs, id))
					return true;
			return false;
		}

		/// <summary>
		/// True when one of the patterns matches the system model (machine type and model) or the
		/// system vendor.
		/// </summary>
		public bool EvalSupportedSystems(string[] systems)
		{
			string model = parser.MTM;
			string vendor = parser.SystemVendor;
			if (systems == null)
				return false;
			foreach (string system in systems)
				if (system != null && system.Length > 0
					&& ((model != null && LevelVersionParser.parseSypportedSystems(system, model))
					|| (vendor != null && LevelVersionParser.parseSypportedSystems(system, vendor))))
					return true;
			return false;
		}

		/// <summary>
		/// True when the CPU address width is one of the values.
		/// </summary>
		public bool EvalCPU(string[] widths)
		{
			return AnyLevel(widths, parser.CPU);
		}

		/// <summary>
		/// Matches the value against the level pattern when one is given, else the version pattern.
		/// </summary>
		private static bool Matches(string level, string version, string value)
		{
			return level != null ? LevelVersionParser.parseLevel(level, value) : LevelVersionParser.parseVersion(version, value);
		}

		private static bool AnyLevel(string[] patterns, string value)
		{
			if (patterns == null || value == null)
				return false;
			foreach (string pattern in patterns)
				if (LevelVersionParser.parseLevel(pattern, value))
					return true;
			return false;
		}

		private static bool AnyEqual(string[] values, string[] facts)
		{
			if (values == null || facts == null)
				return false;
			foreach (string value in values)
				foreach (string fact in facts)
					if (value != null && fact != null && value.ToLower() == fact.ToLower())
						return true;
			return false;
		}
	}
}

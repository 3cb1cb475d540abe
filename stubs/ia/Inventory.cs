// Stand-in for the inventory tool ia.exe that EgatherExecutor starts through
// RendavanCommandLauncher.exe and SUService. It gathers this machine's facts from Linux (the DMI
// files, /etc/os-release, the locale, /sys and the package database) and writes them to
// <filename>.XML as SECTION/TABLE/ROW/ASC|STR elements, each matched on its ID attribute, the
// form EgatherParser reads. Exit code 0 on success, 1 when the output file cannot be written,
// 2 when no output file is named.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

namespace Telrevex.Inventory
{
	public class Inventory
	{
		private const string DMI = "/sys/class/dmi/id/";

		public static int Main(string[] args)
		{
			string fileName = null;
			ArrayList sections = new ArrayList();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].ToLower().StartsWith("-filename"))
				{
					fileName = args[i].Substring(9).Trim('"');
					if (fileName.Length == 0 && i + 1 < args.Length)
						fileName = args[++i].Trim('"');
				}
				else if (args[i] == "-section" || args[i] == "-probes")
				{
					// The names run up to the next option; "SYSTEM_SUMMARY" names "SYSTEM SUMMARY".
					while (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
						sections.Add(args[++i].Replace('_', ' ').ToUpper());
				}
			}
			if (fileName == null || fileName.Length == 0)
				return 2;

			XElement report = new XElement("EGATHER");
			AddSection(report, sections, "SYSTEM SUMMARY",
				Table("System Summary", Row("", "ASC", "System Vendor", Dmi("sys_vendor"), "System Model", Dmi("product_name"))),
				Table("Operating System", Row("", "ASC", "OS", "Linux", "Name", OsRelease("PRETTY_NAME"),
					"Service Level", OsRelease("VERSION_ID"), "CPU Address Width", System.Environment.Is64BitOperatingSystem ? "64" : "32",
					"CPU Architecture", Machine())));
			AddSection(report, sections, "REGIONAL SETTINGS",
				Table("Locale Info", Row("System Default", "ASC", "Locale Language", Language())));
			AddSection(report, sections, "SMBIOS INFORMATION",
				Table("BIOS Information", Row("", "ASC", "Version", Dmi("bios_version"), "Release Date", Dmi("bios_date"))));
			AddSection(report, sections, "Firmware Information",
				Table("Firmware Information", File.Exists(DMI + "ec_firmware_release") ? Row("EC", "STR", "Version", Dmi("ec_firmware_release")) : null));
			AddSection(report, sections, "Installed Software",
				Table("Software shown by Add/Remove Programs", Packages()));
			AddSection(report, sections, "DEVICE DRIVERS AND SERVICES", Table("Device Drivers", Drivers()));
			AddSection(report, sections, "IDE DEVICE INFORMATION", Table("IDE SMART Devices", Disks()));
			AddSection(report, sections, "DEVICE MANAGER SETTINGS", Table("Device Manager Hardware IDs", Devices()));
			AddSection(report, sections, "GATHERER INFORMATION",
				Table("Gatherer Information", Row("", "ASC", "Version", typeof(Inventory).Assembly.GetName().Version.ToString())));

			try
			{
				report.Save(fileName.Replace('\\', '/') + ".XML");
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Adds the section when it was asked for, or when no section list was given.
		/// </summary>
		private static void AddSection(XElement report, ArrayList sections, string id, params XElement[] tables)
		{
			if (sections.Count == 0 || sections.Contains(id.ToUpper()))
				report.Add(new XElement("SECTION", new XAttribute("ID", id), tables));
		}

		private static XElement Table(string id, params object[] rows)
		{
			return new XElement("TABLE", new XAttribute("ID", id), rows);
		}

		/// <summary>
		/// A row of values of one type, given as pairs of ID and value.
		/// </summary>
		private static XElement Row(string id, string type, params string[] values)
		{
			XElement row = new XElement("ROW", new XAttribute("ID", id));
			for (int i = 0; i + 1 < values.Length; i += 2)
				row.Add(new XElement(type, new XAttribute("ID", values[i]), values[i + 1]));
			return row;
		}

		private static string Read(string path)
		{
			try
			{
				return File.ReadAllText(path).Trim();
			}
			catch (Exception)
			{
				return "";
			}
		}

		private static string Dmi(string name)
		{
			return Read(DMI + name);
		}

		private static string OsRelease(string key)
		{
			foreach (string line in Read("/etc/os-release").Split('\n'))
				if (line.StartsWith(key + "="))
					return line.Substring(key.Length + 1).Trim('"');
			return "";
		}

		private static string Machine()
		{
			string arch = Read("/proc/sys/kernel/arch");
			return arch.Length > 0 ? arch : (System.Environment.Is64BitOperatingSystem ? "x86_64" : "i686");
		}

		/// <summary>
		/// The language of the system locale as a two-letter code, "EN" for the C locale.
		/// </summary>
		private static string Language()
		{
			string locale = System.Environment.GetEnvironmentVariable("LC_ALL");
			if (locale == null || locale.Length == 0)
				locale = System.Environment.GetEnvironmentVariable("LANG");
			if (locale == null || locale.Length < 2 || locale.StartsWith("C") || locale.StartsWith("POSIX"))
				return "EN";
			return locale.Substring(0, 2).ToUpper();
		}

		/// <summary>
		/// The installed packages of the package database, one row each, the package name as the
		/// product code.
		/// </summary>
		private static ArrayList Packages()
		{
			ArrayList rows = new ArrayList();
			string name = null;
			foreach (string line in Read("/var/lib/dpkg/status").Split('\n'))
			{
				if (line.StartsWith("Package: "))
					name = line.Substring(9).Trim();
				else if (line.StartsWith("Status: ") && line.EndsWith(" installed") && name != null)
					rows.Add(Row((rows.Count + 1).ToString(), "STR", "Product Code", name));
			}
			return rows;
		}

		/// <summary>
		/// Every driver the kernel lists under /sys/bus, with its module's version or the kernel
		/// release for a driver built into the kernel.
		/// </summary>
		private static ArrayList Drivers()
		{
			ArrayList rows = new ArrayList();
			string release = Read("/proc/sys/kernel/osrelease");
			foreach (string bus in Directories("/sys/bus"))
			{
				foreach (string driver in Directories(bus + "/drivers"))
				{
					string name = Path.GetFileName(driver);
					string version = Read("/sys/module/" + name.Replace('-', '_') + "/version");
					rows.Add(Row((rows.Count + 1).ToString(), "STR", "Service", name,
						"Version", version.Length > 0 ? version : release, "Path", driver,
						"Timestamp", Directory.GetLastWriteTime(driver).ToString("yyyy-MM-dd")));
				}
			}
			return rows;
		}

		/// <summary>
		/// The disks that report a model, with their firmware revision.
		/// </summary>
		private static ArrayList Disks()
		{
			ArrayList rows = new ArrayList();
			foreach (string disk in Directories("/sys/block"))
			{
				string model = Read(disk + "/device/model");
				if (model.Length == 0)
					continue;
				string firmware = Read(disk + "/device/firmware_rev");
				rows.Add(Row((rows.Count + 1).ToString(), "ASC", "Model", model,
					"Firmware", firmware.Length > 0 ? firmware : Read(disk + "/device/rev")));
			}
			return rows;
		}

		/// <summary>
		/// The PCI devices with their hardware and compatible IDs in the Windows form.
		/// </summary>
		private static ArrayList Devices()
		{
			ArrayList rows = new ArrayList();
			foreach (string device in Directories("/sys/bus/pci/devices"))
			{
				string ven = "PCI\\VEN_" + Hex(device, "vendor", 4) + "&DEV_" + Hex(device, "device", 4);
				string rev = "&REV_" + Hex(device, "revision", 2);
				string subsys = "&SUBSYS_" + Hex(device, "subsystem_device", 4) + Hex(device, "subsystem_vendor", 4);
				rows.Add(Row((rows.Count + 1).ToString(), "STR",
					"HardwareID", ven + subsys + rev + "," + ven + subsys,
					"CompatibleIDs", ven + rev + "," + ven + ",PCI\\VEN_" + Hex(device, "vendor", 4) + "&CC_" + Hex(device, "class", 6)));
			}
			return rows;
		}

		private static string Hex(string device, string name, int digits)
		{
			string value = Read(device + "/" + name);
			if (value.StartsWith("0x"))
				value = value.Substring(2);
			value = value.ToUpper();
			return value.Length > digits ? value.Substring(value.Length - digits) : value.PadLeft(digits, '0');
		}

		private static string[] Directories(string path)
		{
			try
			{
				string[] dirs = Directory.GetDirectories(path);
				Array.Sort(dirs);
				return dirs;
			}
			catch (Exception)
			{
				return new string[0];
			}
		}
	}
}

// Stand-in for WMI (System.Management), which Mono does not implement. It answers, from this
// machine, the queries the program makes: Win32_LogicalDisk (one per mounted block device and the
// root, DeviceID = mount point, "/." for the root so that a "\folder" appended to it names a
// folder, DriveType 2 removable, 3 fixed, 5 optical, FreeSpace, Size), and
// the ASSOCIATORS OF chain logical disk -> Win32_DiskPartition -> Win32_DiskDrive (InterfaceType
// USB, 1394 or IDE from the device's place in /sys).
using System;
using System.Collections;
using System.IO;

namespace System.Management
{
	/// <summary>A WQL SELECT query.</summary>
	public class SelectQuery
	{
		private string queryString;

		public SelectQuery(string queryString)
		{
			this.queryString = queryString;
		}

		public string QueryString
		{
			get { return queryString; }
		}
	}

	/// <summary>One WMI object: its properties by name.</summary>
	public class ManagementObject
	{
		private string path = null;
		private Hashtable properties = new Hashtable(StringComparer.OrdinalIgnoreCase);

		internal ManagementObject()
		{
		}

		/// <summary>The object at a path such as win32_logicaldisk.deviceid="C:"; Get loads it.</summary>
		public ManagementObject(string path)
		{
			this.path = path;
		}

		public object this[string name]
		{
			get { return properties[name]; }
			set { properties[name] = value; }
		}

		/// <summary>
		/// Loads the logical disk of the path: the one with that DeviceID, else the one mounted on
		/// the longest prefix of it, else the root.
		/// </summary>
		public void Get()
		{
			int dot = path.IndexOf('.');
			int eq = path.IndexOf('=');
			if(dot < 0 || eq < 0 || String.Compare(path.Substring(0, dot), "Win32_LogicalDisk", true) != 0)
				throw new ManagementException("Not found: " + path);
			string key = path.Substring(eq + 1).Trim('"', '\'', ' ');
			ManagementObject best = null;
			foreach(ManagementObject disk in Machine.LogicalDisks())
			{
				string id = (string)disk["DeviceID"];
				bool holds = key == id || key.StartsWith(id + "/");
				if(best == null && id == Machine.ROOT || holds && (best == null || best["DeviceID"].Equals(Machine.ROOT) || id.Length > ((string)best["DeviceID"]).Length))
					best = disk;
			}
			if(best == null)
				throw new ManagementException("Not found: " + path);
			properties = best.properties;
		}
	}

	/// <summary>The objects a query found.</summary>
	public class ManagementObjectCollection : IEnumerable
	{
		private ArrayList objects;

		internal ManagementObjectCollection(ArrayList objects)
		{
			this.objects = objects;
		}

		public int Count
		{
			get { return objects.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return objects.GetEnumerator();
		}
	}

	/// <summary>Runs a query.</summary>
	public class ManagementObjectSearcher
	{
		private string query;

		public ManagementObjectSearcher(string queryString)
		{
			query = queryString;
		}

		public ManagementObjectSearcher(SelectQuery query)
		{
			this.query = query.QueryString;
		}

		/// <summary>
		/// Answers "SELECT * FROM Win32_LogicalDisk [WHERE P = v OR ...]" and
		/// "ASSOCIATORS OF {Class.DeviceID='x'} WHERE AssocClass = ...".
		/// </summary>
		public ManagementObjectCollection Get()
		{
			string q = query.Trim();
			ArrayList found = new ArrayList();
			if(q.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
			{
				int from = q.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase);
				int where = q.IndexOf(" WHERE ", StringComparison.OrdinalIgnoreCase);
				string wmiClass = (where < 0 ? q.Substring(from + 6) : q.Substring(from + 6, where - from - 6)).Trim();
				if(String.Compare(wmiClass, "Win32_LogicalDisk", true) != 0)
					throw new ManagementException("Invalid class " + wmiClass);
				foreach(ManagementObject disk in Machine.LogicalDisks())
					if(where < 0 || Matches(disk, q.Substring(where + 7)))
						found.Add(disk);
			}
			else if(q.StartsWith("ASSOCIATORS OF", StringComparison.OrdinalIgnoreCase))
			{
				int open = q.IndexOf('{');
				int close = q.IndexOf('}');
				string reference = q.Substring(open + 1, close - open - 1);
				string source = reference.Substring(0, reference.IndexOf('.'));
				string id = reference.Substring(reference.IndexOf('=') + 1).Trim('\'', '"', ' ');
				found.AddRange(Machine.Associators(source, id));
			}
			else
				throw new ManagementException("Invalid query " + q);
			return new ManagementObjectCollection(found);
		}

		/// <summary>True when one of the OR terms "Property = value" holds.</summary>
		private static bool Matches(ManagementObject o, string condition)
		{
			foreach(string term in condition.Split(new string[]{" OR ", " or ", " Or "}, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] sides = term.Split('=');
				if(sides.Length == 2 && String.Compare(Convert.ToString(o[sides[0].Trim()]), sides[1].Trim().Trim('\'', '"'), true) == 0)
					return true;
			}
			return false;
		}
	}

	/// <summary>A WMI error.</summary>
	public class ManagementException : Exception
	{
		public ManagementException(string msg) : base(msg) {}
	}

	/// <summary>Reads the disks of this machine.</summary>
	internal class Machine
	{
		internal const string ROOT = "/.";

		/// <summary>Mounted block devices by mount point, and the root.</summary>
		internal static ArrayList LogicalDisks()
		{
			ArrayList disks = new ArrayList();
			Hashtable seen = new Hashtable();
			foreach(string line in File.ReadAllLines("/proc/mounts"))
			{
				string[] f = line.Split(' ');
				string mount = f[1].Replace("\\040", " ");
				if(seen.ContainsKey(mount) || mount != "/" && !f[0].StartsWith("/dev/"))
					continue;
				seen[mount] = true;
				string device = f[0].StartsWith("/dev/") ? f[0].Substring(5) : "";
				ManagementObject disk = new ManagementObject();
				disk["DeviceID"] = (mount == "/") ? ROOT : mount;
				disk["Name"] = mount;
				disk["FileSystem"] = f[2];
				disk["DriveType"] = (f[2] == "iso9660" || f[2] == "udf") ? 5 : IsRemovable(device) ? 2 : 3;
				disk["Partition"] = device;
				try
				{
					DriveInfo info = new DriveInfo(mount);
					disk["FreeSpace"] = (ulong)info.AvailableFreeSpace;
					disk["Size"] = (ulong)info.TotalSize;
				}
				catch(Exception)
				{
					disk["FreeSpace"] = (ulong)0;
					disk["Size"] = (ulong)0;
				}
				disks.Add(disk);
			}
			return disks;
		}

		[System.Runtime.InteropServices.DllImport("libc")]
		private static extern IntPtr realpath(string path, IntPtr resolved);

		/// <summary>The path with its links resolved, or the path when it cannot be.</summary>
		private static string RealPath(string path)
		{
			IntPtr resolved = realpath(path, IntPtr.Zero);
			return (resolved == IntPtr.Zero) ? path : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(resolved);
		}

		/// <summary>The disk of a partition, as /sys names it (sda1 -> sda).</summary>
		private static string DiskOf(string partition)
		{
			string device = RealPath("/sys/class/block/" + partition);
			return File.Exists(device + "/partition") ? Path.GetFileName(Path.GetDirectoryName(device)) : partition;
		}

		private static bool IsRemovable(string device)
		{
			string file = "/sys/block/" + DiskOf(device) + "/removable";
			return device.Length > 0 && File.Exists(file) && File.ReadAllText(file).Trim() == "1";
		}

		/// <summary>Objects associated with the one given.</summary>
		internal static ArrayList Associators(string source, string id)
		{
			ArrayList found = new ArrayList();
			if(String.Compare(source, "Win32_LogicalDisk", true) == 0)
			{
				foreach(ManagementObject disk in LogicalDisks())
					if((string)disk["DeviceID"] == id && ((string)disk["Partition"]).Length > 0)
					{
						ManagementObject partition = new ManagementObject();
						partition["DeviceID"] = disk["Partition"];
						found.Add(partition);
					}
			}
			else if(String.Compare(source, "Win32_DiskPartition", true) == 0)
			{
				string path = RealPath("/sys/class/block/" + DiskOf(id));
				ManagementObject drive = new ManagementObject();
				drive["DeviceID"] = DiskOf(id);
				drive["InterfaceType"] = path.Contains("/usb") ? "USB" : (path.Contains("firewire") || path.Contains("ieee1394")) ? "1394" : "IDE";
				found.Add(drive);
			}
			return found;
		}
	}
}

// Stand-in for RegistryTools.exe, the maker's tool that SUService runs to write the machine's
// registry: adds or deletes one string value in Mono's registry.
//   RegistryTools /add /path HIVE\key /key NAME /value DATA /type sz
//   RegistryTools /delete /path HIVE\key /key NAME [/value ...] [/type ...]
// The words after a switch up to the next switch make its value, joined by single spaces.
using System;
using System.Collections;
using Microsoft.Win32;

namespace RegistryTools
{
	public class RegistryTools
	{
		public static int Main(string[] args)
		{
			Hashtable options = new Hashtable();
			string verb = null;
			string option = null;
			foreach (string arg in args)
			{
				string name = arg.ToLower();
				if (name == "/add" || name == "/delete")
					verb = name;
				else if (name == "/path" || name == "/key" || name == "/value" || name == "/type")
				{
					option = name;
					options[option] = null;
				}
				else if (option != null)
					options[option] = options[option] == null ? arg : options[option] + " " + arg;
			}
			string path = (string) options["/path"];
			string key = (string) options["/key"];
			if (verb == null || path == null || key == null)
			{
				Console.Error.WriteLine("Usage: RegistryTools /add|/delete /path HIVE\\key /key NAME [/value DATA] [/type sz]");
				return 1;
			}
			try
			{
				path = path.TrimEnd('\\');
				int slash = path.IndexOf('\\');
				RegistryKey hive = Hive(slash < 0 ? path : path.Substring(0, slash));
				string subKey = slash < 0 ? "" : path.Substring(slash + 1);
				if (verb == "/add")
				{
					string value = (string) options["/value"];
					using (RegistryKey k = hive.CreateSubKey(subKey))
						k.SetValue(key, value == null ? "" : value);
				}
				else
				{
					using (RegistryKey k = hive.OpenSubKey(subKey, true))
						if (k != null)
							k.DeleteValue(key, false);
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}

		/// <summary>
		/// The hive a full key name such as HKEY_LOCAL_MACHINE starts with.
		/// </summary>
		public static RegistryKey Hive(string name)
		{
			switch (name.ToUpper())
			{
				case "HKEY_LOCAL_MACHINE":
					return Registry.LocalMachine;
				case "HKEY_CURRENT_USER":
					return Registry.CurrentUser;
				case "HKEY_CLASSES_ROOT":
					return Registry.ClassesRoot;
				case "HKEY_USERS":
					return Registry.Users;
				case "HKEY_CURRENT_CONFIG":
					return Registry.CurrentConfig;
				default:
					throw new ArgumentException("Unknown hive " + name);
			}
		}
	}
}

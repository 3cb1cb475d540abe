using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rendavan.Tests
{
	/// <summary>
	/// Points HKLM InstallationDir at 003_Rendavan's output folder (the install folder) and imports
	/// its default\default.reg, so that tests run against the shipped settings.
	/// </summary>
	public static class TestInstall
	{
		/// <summary>
		/// The install folder, ending with a separator.
		/// </summary>
		public static string Directory
		{
			get
			{
				string bin = Path.GetDirectoryName(new Uri(typeof(TestInstall).Assembly.CodeBase).LocalPath);
				string dir = bin;
				while (!File.Exists(Path.Combine(dir, "Rendavan.sln")))
					dir = Path.GetDirectoryName(dir);
				return Path.Combine(dir, "003_Rendavan", "bin", Path.GetFileName(bin)) + Path.DirectorySeparatorChar;
			}
		}

		/// <summary>
		/// Sets InstallationDir and imports the defaults; returns the install folder.
		/// </summary>
		public static string Prepare()
		{
			string dir = Directory;
			Registry.LocalMachine.CreateSubKey(@"Software\Evritra\System Update").SetValue("InstallationDir", dir);
			Import(dir + "default" + Path.DirectorySeparatorChar + "default.reg");
			return dir;
		}

		/// <summary>
		/// Imports the string and multi-string values of a .reg file into the registry.
		/// </summary>
		public static void Import(string file)
		{
			RegistryKey key = null;
			foreach (string line in File.ReadAllLines(file))
			{
				Match m;
				if ((m = Regex.Match(line, @"^\[HKEY_(LOCAL_MACHINE|CURRENT_USER)\\(.*)\]$")).Success)
				{
					if (key != null)
						key.Close();
					key = (m.Groups[1].Value == "CURRENT_USER" ? Registry.CurrentUser : Registry.LocalMachine).CreateSubKey(m.Groups[2].Value);
				}
				else if ((m = Regex.Match(line, "^\"(.*?)\"=\"(.*)\"$")).Success)
					key.SetValue(m.Groups[1].Value, Regex.Replace(m.Groups[2].Value, @"\\(.)", "$1"));
				else if ((m = Regex.Match(line, "^\"(.*?)\"=hex\\(7\\):(.*)$")).Success)
				{
					string[] hex = m.Groups[2].Value.Split(',');
					byte[] data = new byte[hex.Length];
					for (int i = 0; i < hex.Length; i++)
						data[i] = Convert.ToByte(hex[i], 16);
					key.SetValue(m.Groups[1].Value, Encoding.Unicode.GetString(data).TrimEnd('\0').Split('\0'));
				}
			}
			if (key != null)
				key.Close();
		}
	}
}

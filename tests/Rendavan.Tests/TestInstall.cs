using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rendavan.Tests
{
	/// <summary>
	/// Points HKLM InstallationDir at Rendavan's output folder (the install folder) and imports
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
				return Path.Combine(dir, "Rendavan", "bin", Path.GetFileName(bin)) + Path.DirectorySeparatorChar;
			}
		}

		/// <summary>
		/// Sets InstallationDir and imports the defaults; returns the install folder.
		/// </summary>
		public static string Prepare()
		{
			string dir = Directory;
			Registry.LocalMachine.CreateSubKey(@"Software\Evritra\System Update").SetValue("InstallationDir", dir);
			RegistryTools.Regedit.Main(new string[] { "/s", dir + "default" + Path.DirectorySeparatorChar + "default.reg" });
			return dir;
		}

		/// <summary>
		/// Copies a folder with its subfolders, overwriting files already there.
		/// </summary>
		public static void Copy(string from, string to)
		{
			System.IO.Directory.CreateDirectory(to);
			foreach (string file in System.IO.Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			foreach (string folder in System.IO.Directory.GetDirectories(from))
				Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
		}
	}
}

// Stand-in for the maker's utility library (Telrevex.Util), written from its callers.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Telrevex.Util
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public class StringUtilities
	{
		/// <summary>
		/// True when both strings are equal.
		/// </summary>
		public static bool Compare(string a, string b, bool ignoreCase)
		{
			return String.Compare(a, b, ignoreCase) == 0;
		}
	}

	/// <summary>
	/// Registry helpers.
	/// </summary>
	public class RegistryUtilities
	{
		/// <summary>
		/// Registry roots.
		/// </summary>
		public enum REGUTIL_KEYS
		{
			HKLM, HKCU
		}

		/// <summary>
		/// Reads a string value, null when the key or value is missing.
		/// </summary>
		public static string ReadSZ(REGUTIL_KEYS root, string path, string valueName)
		{
			RegistryKey rootKey = root == REGUTIL_KEYS.HKLM ? Registry.LocalMachine : Registry.CurrentUser;
			using (RegistryKey key = rootKey.OpenSubKey(path))
			{
				if (key == null)
					return null;
				object value = key.GetValue(valueName);
				return value == null ? null : value.ToString();
			}
		}
	}

	/// <summary>
	/// Window helpers.
	/// </summary>
	public class Win32Api
	{
		/// <summary>
		/// Brings the window of the handle to the front.
		/// </summary>
		public static void SetFrontWindow(IntPtr hWnd)
		{
			Form form = Control.FromHandle(hWnd) as Form;
			if (form != null)
			{
				form.BringToFront();
				form.Activate();
			}
		}
	}

	/// <summary>
	/// Operating system names and the names each one is compatible with.
	/// </summary>
	public static class Wildcard
	{
		private static readonly string[][] COMPATIBLE = new string[][]
		{
			new string[] { "2000", "2000" },
			new string[] { "XP", "XP", "XPHome", "XPProfessional", "XPTablet", "XPMediaCenter" },
			new string[] { "Vista", "Vista", "VistaHome", "VistaBusiness", "VistaUltimate", "VistaEnterprise" },
		};

		/// <summary>
		/// The operating systems compatible with os (os itself first); empty when os is empty.
		/// </summary>
		public static string[] TransToCompatibleOSs(string os)
		{
			if (os == null || os.Trim().Length == 0)
				return new string[0];
			os = os.Trim();
			foreach (string[] family in COMPATIBLE)
			{
				if (String.Compare(family[0], os, true) == 0)
				{
					string[] result = new string[family.Length - 1];
					Array.Copy(family, 1, result, 0, result.Length);
					return result;
				}
			}
			return new string[] { os };
		}
	}

	/// <summary>
	/// One running instance per name on this machine.
	/// </summary>
	public class Singleton
	{
		private static string lockFile = null;

		/// <summary>
		/// True when no other live process holds the name; the name is then held until Dispose.
		/// </summary>
		public static bool AmIFirst(string appName)
		{
			string path = Path.Combine(Path.GetTempPath(), appName + ".instance");
			int me = Process.GetCurrentProcess().Id;
			if (File.Exists(path))
			{
				int pid;
				if (Int32.TryParse(File.ReadAllText(path).Trim(), out pid) && pid != me && IsAlive(pid))
					return false;
			}
			File.WriteAllText(path, me.ToString());
			lockFile = path;
			return true;
		}

		/// <summary>
		/// Releases the name.
		/// </summary>
		public static void Dispose()
		{
			if (lockFile != null && File.Exists(lockFile))
				File.Delete(lockFile);
			lockFile = null;
		}

		private static bool IsAlive(int pid)
		{
			try
			{
				return !Process.GetProcessById(pid).HasExited;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
	}
}

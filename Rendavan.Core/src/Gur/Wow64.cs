using System;
using Microsoft.Win32;

namespace Rendavan.Gur
{
	/// <summary>
	/// WOW64 redirection switch for the registry readers: while redirection is disabled,
	/// Wow64RegistryKey opens the 64-bit view of the registry, otherwise the default view.
	/// </summary>
	public class Wow64
	{
		[ThreadStatic]
		private static bool disabled;

		/// <summary>
		/// Whether redirection is disabled on this thread.
		/// </summary>
		public static bool Disabled
		{
			get { return disabled; }
		}

		/// <summary>
		/// Disables redirection on this thread.
		/// </summary>
		public static void DisableRedirection()
		{
			disabled = true;
		}

		/// <summary>
		/// Enables redirection on this thread.
		/// </summary>
		public static void EnableRedirection()
		{
			disabled = false;
		}
	}

	/// <summary>
	/// Registry reads by hive name, key path and value name, in the view that Wow64 selects.
	/// </summary>
	public class Wow64RegistryKey
	{
		private static RegistryKey Open(string root, string key)
		{
			RegistryHive hive;
			switch (root)
			{
				case "HKEY_CLASSES_ROOT": hive = RegistryHive.ClassesRoot; break;
				case "HKEY_CURRENT_USER": hive = RegistryHive.CurrentUser; break;
				case "HKEY_LOCAL_MACHINE": hive = RegistryHive.LocalMachine; break;
				case "HKEY_USERS": hive = RegistryHive.Users; break;
				case "HKEY_CURRENT_CONFIG": hive = RegistryHive.CurrentConfig; break;
				default: return null;
			}
			RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, Wow64.Disabled ? RegistryView.Registry64 : RegistryView.Default);
			return baseKey.OpenSubKey(key);
		}

		/// <summary>
		/// Whether the key exists and can be opened for reading.
		/// </summary>
		public static bool OpenRegKey(string root, string key)
		{
			try
			{
				RegistryKey rk = Open(root, key);
				if (rk == null)
					return false;
				rk.Close();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The value's data as the registry stores it: strings in the ANSI code page (a multi-string
		/// NUL-separated), integers as their four bytes; null when the key or value is missing.
		/// </summary>
		public static byte[] QueryRegValue(string root, string key, string field, RegType type)
		{
			RegistryKey rk = Open(root, key);
			if (rk == null)
				return null;
			object data = rk.GetValue(field);
			rk.Close();
			if (data == null)
				return null;
			switch (type)
			{
				case RegType.STRINGARRAY:
					string[] items = data as string[];
					return System.Text.Encoding.Default.GetBytes(items != null ? String.Join("\0", items) + "\0\0" : data.ToString());
				case RegType.INT32:
					return BitConverter.GetBytes(Convert.ToInt32(data));
				case RegType.BYTEARRAY:
					if (data is byte[])
						return (byte[])data;
					return System.Text.Encoding.Default.GetBytes(data.ToString());
				default:
					return System.Text.Encoding.Default.GetBytes(data.ToString() + "\0");
			}
		}
	}
}

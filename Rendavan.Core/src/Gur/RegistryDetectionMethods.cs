using System;
using Microsoft.Win32;

namespace Rendavan.Gur
{
	/// <summary>
	/// Evaluates the registry rules. A key is written with its root first, long or short:
	/// "HKEY_LOCAL_MACHINE\SOFTWARE\X" or "HKLM\SOFTWARE\X".
	/// </summary>
	public class RegistryDetectionMethods
	{
		/// <summary>
		/// True when one of the keys exists. A key under an unknown root throws
		/// NullReferenceException.
		/// </summary>
		public bool EvalRegistryKey(string[] keys)
		{
			foreach (string key in keys)
			{
				if (key == null || key.Trim().Length == 0)
					continue;
				RegistryKey opened = OpenKey(key);
				if (opened != null)
				{
					opened.Close();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when the value, read as text, matches the version pattern.
		/// </summary>
		public bool EvalRegistryValueByVersion(string key, string valueName, string version)
		{
			object value = GetValue(key, valueName);
			return value != null && LevelVersionParser.parseVersion(version, value.ToString());
		}

		/// <summary>
		/// True when the value, read as text, matches the level pattern.
		/// </summary>
		public bool EvalRegistryValueByLevel(string key, string valueName, string level)
		{
			object value = GetValue(key, valueName);
			return value != null && LevelVersionParser.parseLevel(level, value.ToString());
		}

		/// <summary>
		/// True when the REG_BINARY value holds exactly these bytes.
		/// </summary>
		public bool EvalRegistryKeyValueByValue(string key, string valueName, byte[] expected)
		{
			byte[] value = GetValue(key, valueName) as byte[];
			if (value == null || value.Length != expected.Length)
				return false;
			for (int i = 0; i < value.Length; i++)
				if (value[i] != expected[i])
					return false;
			return true;
		}

		/// <summary>
		/// True when the REG_DWORD value is this number.
		/// </summary>
		public bool EvalRegistryKeyValueByValue(string key, string valueName, int expected)
		{
			object value = GetValue(key, valueName);
			return value is int && (int)value == expected;
		}

		/// <summary>
		/// True when the REG_SZ or REG_EXPAND_SZ value is this text, unexpanded.
		/// </summary>
		public bool EvalRegistryKeyValueByValue(string key, string valueName, string expected)
		{
			object value = GetValue(key, valueName);
			return value is string && (string)value == expected;
		}

		private static object GetValue(string key, string valueName)
		{
			RegistryKey opened = OpenKey(key);
			if (opened == null)
				return null;
			try
			{
				return opened.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
			}
			finally
			{
				opened.Close();
			}
		}

		/// <summary>
		/// Opens the key for reading, or gives null when it does not exist.
		/// </summary>
		private static RegistryKey OpenKey(string key)
		{
			key = key.Trim();
			int slash = key.IndexOf('\\');
			string root = (slash < 0 ? key : key.Substring(0, slash)).ToUpper();
			string path = slash < 0 ? "" : key.Substring(slash + 1);
			RegistryKey rootKey = null;
			switch (root)
			{
				case "HKEY_LOCAL_MACHINE": case "HKLM": rootKey = Registry.LocalMachine; break;
				case "HKEY_CURRENT_USER": case "HKCU": rootKey = Registry.CurrentUser; break;
				case "HKEY_CLASSES_ROOT": case "HKCR": rootKey = Registry.ClassesRoot; break;
				case "HKEY_USERS": case "HKU": rootKey = Registry.Users; break;
				case "HKEY_CURRENT_CONFIG": case "HKCC": rootKey = Registry.CurrentConfig; break;
			}
			return rootKey.OpenSubKey(path);
		}
	}
}

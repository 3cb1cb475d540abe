// Stand-in for the Windows registry editor's silent import, `regedit /s FILE.reg`: reads a
// "Windows Registry Editor Version 5.00" file and writes its keys, string values ("name"="data")
// and multi-string values ("name"=hex(7):..) into Mono's registry.
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace RegistryTools
{
	/// <summary>
	/// Only quoted string values and hex(7) multi-string values are written. Lines such as dword:,
	/// hex: or "@"= default values are skipped without error, unlike regedit, which imports them.
	/// </summary>
	public class Regedit
	{
		public static int Main(string[] args)
		{
			string file = null;
			foreach (string arg in args)
				if (arg.ToLower() != "/s")
					file = arg;
			if (file == null)
			{
				Console.Error.WriteLine("Usage: regedit /s FILE.reg");
				return 1;
			}
			try
			{
				RegistryKey key = null;
				string pending = "";
				foreach (string read in File.ReadAllLines(file))
				{
					string line = pending + read.Trim();
					pending = "";
					if (line.EndsWith("\\") && line.IndexOf("=hex") > 0)
					{
						pending = line.Substring(0, line.Length - 1);
						continue;
					}
					if (line.StartsWith("[") && line.EndsWith("]"))
					{
						if (key != null)
							key.Close();
						string path = line.Substring(1, line.Length - 2);
						int slash = path.IndexOf('\\');
						key = RegistryTools.Hive(slash < 0 ? path : path.Substring(0, slash)).CreateSubKey(slash < 0 ? "" : path.Substring(slash + 1));
					}
					else if (key != null && line.StartsWith("\""))
						SetValue(key, line);
				}
				if (key != null)
					key.Close();
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}

		/// <summary>
		/// Writes one "name"=... line of the current key.
		/// </summary>
		private static void SetValue(RegistryKey key, string line)
		{
			int equals = line.IndexOf("\"=", 1);
			string name = Unescape(line.Substring(1, equals - 1));
			string data = line.Substring(equals + 2);
			if (data.StartsWith("\""))
				key.SetValue(name, Unescape(data.Substring(1, data.Length - 2)));
			else if (data.StartsWith("hex(7):"))
			{
				string[] hex = data.Substring(7).Split(',');
				byte[] bytes = new byte[hex.Length];
				for (int i = 0; i < hex.Length; i++)
					bytes[i] = Convert.ToByte(hex[i].Trim(), 16);
				string text = Encoding.Unicode.GetString(bytes).TrimEnd('\0');
				key.SetValue(name, text.Split('\0'), RegistryValueKind.MultiString);
			}
		}

		private static string Unescape(string text)
		{
			return text.Replace("\\\\", "\u0001").Replace("\\\"", "\"").Replace("\u0001", "\\");
		}
	}
}

using System;
using System.Collections;
using System.IO;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Reads the hardware IDs of a driver's devices from its INF file. The [Manufacturer] entry of
	/// the manufacturer names its models sections (plain and decorated, such as Models.NTamd64);
	/// there each device line "description = install section, hardware ID[, compatible IDs]" whose
	/// description is one of the given ones gives its hardware ID. A name written as %key% also
	/// matches its value in [Strings].
	/// </summary>
	public class INFParser
	{
		private Hashtable sections = new Hashtable();
		private string hardwareID = "";

		/// <param name="inf">Path of the INF file</param>
		/// <param name="mfg">Manufacturer; null or empty takes every manufacturer</param>
		/// <param name="deviceDesc">Device descriptions; null or empty takes every device</param>
		public INFParser(string inf, string mfg, string[] deviceDesc)
		{
			Read(inf);
			ArrayList ids = new ArrayList();
			foreach (string line in Lines("Manufacturer"))
			{
				string[] entry = Split(line);
				if (!Matches(entry[0], new string[] { mfg }))
					continue;
				string[] models = (entry[1] == null ? entry[0] : entry[1]).Split(',');
				for (int i = 0; i < models.Length; i++)
				{
					string section = models[0].Trim() + (i == 0 ? "" : "." + models[i].Trim());
					foreach (string device in Lines(section))
					{
						string[] description = Split(device);
						if (description[1] == null || !Matches(description[0], deviceDesc))
							continue;
						string[] values = description[1].Split(',');
						if (values.Length > 1 && values[1].Trim().Length > 0 && !ids.Contains(values[1].Trim()))
							ids.Add(values[1].Trim());
					}
				}
			}
			hardwareID = String.Join(",", (string[]) ids.ToArray(typeof(string)));
		}

		/// <summary>
		/// The hardware IDs found, separated by commas; empty when none.
		/// </summary>
		public string HardwareID
		{
			get { return hardwareID; }
		}

		/// <summary>
		/// Keeps the lines of each section, without comments and blank lines, by lower-case name.
		/// </summary>
		private void Read(string inf)
		{
			ArrayList current = null;
			foreach (string read in File.ReadAllLines(inf))
			{
				string line = read;
				bool quoted = false;
				for (int i = 0; i < line.Length; i++)
				{
					if (line[i] == '"')
						quoted = !quoted;
					else if (line[i] == ';' && !quoted)
						line = line.Substring(0, i);
				}
				line = line.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					string name = line.Substring(1, line.Length - 2).Trim().ToLower();
					current = (ArrayList) sections[name];
					if (current == null)
						sections[name] = current = new ArrayList();
				}
				else if (line.Length > 0 && current != null)
					current.Add(line);
			}
		}

		private ArrayList Lines(string section)
		{
			ArrayList lines = (ArrayList) sections[section.ToLower()];
			return lines == null ? new ArrayList() : lines;
		}

		/// <summary>
		/// Splits "name = value" into the name and the value (null without '=').
		/// </summary>
		private static string[] Split(string line)
		{
			int equals = line.IndexOf('=');
			if (equals < 0)
				return new string[] { line.Trim().Trim('"'), null };
			return new string[] { line.Substring(0, equals).Trim().Trim('"'), line.Substring(equals + 1).Trim() };
		}

		/// <summary>
		/// Whether a name, as written, without its '%' or as its [Strings] value, is one of the
		/// wanted names (ignoring case); with no wanted name every name matches.
		/// </summary>
		private bool Matches(string name, string[] wanted)
		{
			string value = name;
			if (name.Length > 1 && name.StartsWith("%") && name.EndsWith("%"))
				foreach (string line in Lines("Strings"))
				{
					string[] entry = Split(line);
					if (String.Compare(entry[0], name.Trim('%'), true) == 0 && entry[1] != null)
						value = entry[1].Trim('"');
				}
			bool any = false;
			if (wanted != null)
				foreach (string w in wanted)
				{
					if (w == null || w.Trim().Length == 0)
						continue;
					any = true;
					if (String.Compare(w.Trim(), name, true) == 0 || String.Compare(w.Trim(), name.Trim('%'), true) == 0
						|| String.Compare(w.Trim(), value, true) == 0)
						return true;
				}
			return !any;
		}
	}
}

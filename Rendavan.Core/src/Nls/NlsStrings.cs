using System;
using System.Collections;
using System.IO;
using System.Text;
using Rendavan.Util.Log;

namespace Rendavan.Nls
{
	/// <summary>
	/// One table of texts read from a language file: one "KEY=text" a line, "#" starting a comment,
	/// "\n" in a text standing for a line break and "%1".."%9" for the values given to GetString.
	/// </summary>
	public class NlsStrings
	{
		private Hashtable strings = new Hashtable();

		/// <summary>
		/// Reads the file; an unreadable file throws the IOException.
		/// </summary>
		public NlsStrings(string file)
		{
			foreach(string line in File.ReadAllLines(file, Encoding.UTF8))
			{
				int equals = line.IndexOf('=');
				if(line.StartsWith("#") || equals < 1)
					continue;
				strings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Replace("\\n", System.Environment.NewLine);
			}
		}

		/// <summary>
		/// The text of the key; a key the file lacks gives the key itself.
		/// </summary>
		public string this[string key]
		{
			get { return GetString(key); }
		}

		public string GetString(string key)
		{
			string text = (string)strings[key];
			if(text == null)
			{
				RendavanLogger.Instance.Severe("The language files have no text for " + key);
				text = key;
			}
			return text;
		}

		/// <summary>
		/// The text of the key with %1, %2... replaced by the wildcards in order.
		/// </summary>
		public string GetString(string key, params string[] wildcards)
		{
			string text = GetString(key);
			if(wildcards != null)
				for(int i = wildcards.Length; i > 0; i--)
					text = text.Replace("%" + i, wildcards[i - 1]);
			return text;
		}
	}
}

// Stand-in for the maker's local repository library (Telrevex.LocalRepositoryDatabase): reads a
// repository's index, written from its callers. The index is database.xml at the repository root:
//   <Database>
//     <Package url="\folder\descriptor.xml" size="bytes" mtm="2373,6457" os="*" lang="EN,*"/>
//   </Database>
// url is relative to the root; mtm (machine types, 4 characters), os and lang are comma lists
// matched without case, where "*" or a missing attribute matches anything.
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Telrevex.Helpcenter.Quest;
using Telrevex.Util.Log;

namespace Telrevex.LocalRepositoryDatabase
{
	/// <summary>
	/// Finds the package descriptors of a local repository that fit a machine.
	/// </summary>
	public class LocalRepositoryDatabaseManager
	{
		/// <summary>Name of the index at the repository root.</summary>
		public const string INDEX_FILE = "database.xml";

		/// <summary>Logger of the searches; may be null.</summary>
		public static ILogger Logger = null;

		private static int progress = 0;

		/// <summary>Percentage of the index entries read by the running search.</summary>
		public static int Progress()
		{
			return progress;
		}

		/// <summary>
		/// Gets the descriptors of the repository at location that fit the machine type, operating
		/// system and language given; a null filter matches every entry.
		/// </summary>
		public static Descriptor[] GetDescriptors(string location, string mtm, string os, string osLang, string reserved)
		{
			return GetDescriptors(location, mtm, os, osLang, reserved, false);
		}

		/// <summary>
		/// As the five-argument form; a probe tells no folder to RepositoryFolderSearch.
		/// </summary>
		/// <exception cref="LocalRepositoryDatabaseException">The repository is missing or its
		/// index cannot be read.</exception>
		public static Descriptor[] GetDescriptors(string location, string mtm, string os, string osLang, string reserved, bool probe)
		{
			progress = 0;
			string root = location.TrimEnd('\\', '/');
			if(!Directory.Exists(location))
				throw new LocalRepositoryDatabaseException("The local repository " + location + " was not found");
			ArrayList found = new ArrayList();
			string index = root + @"\" + INDEX_FILE;
			if(!File.Exists(index))
			{
				Log(Level.INFO, "The local repository " + location + " has no index, it holds no packages");
				progress = 100;
				return new Descriptor[0];
			}
			XmlNodeList entries;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(index);
				entries = doc.SelectNodes("/Database/Package");
			}
			catch(Exception e)
			{
				throw new LocalRepositoryDatabaseException("The index of " + location + " cannot be read", e);
			}
			for(int i = 0; i < entries.Count; i++)
			{
				XmlElement entry = (XmlElement)entries[i];
				progress = (i + 1) * 100 / entries.Count;
				string url = entry.GetAttribute("url");
				if(!url.StartsWith(@"\") || !Fits(entry.GetAttribute("mtm"), mtm) || !Fits(entry.GetAttribute("os"), os) || !Fits(entry.GetAttribute("lang"), osLang))
					continue;
				string folder = root + url.Substring(0, url.LastIndexOf(@"\"));
				if(!probe)
					RepositoryFolderSearch.Searching(folder);
				if(!File.Exists(root + url))
				{
					Log(Level.WARNING, "The index of " + location + " names a missing descriptor: " + url);
					continue;
				}
				Descriptor descriptor = new Descriptor();
				descriptor.Url = url;
				descriptor.FileName = url.Substring(url.LastIndexOf(@"\") + 1);
				long size;
				descriptor.Size = Int64.TryParse(entry.GetAttribute("size"), out size) ? size : 0;
				found.Add(descriptor);
			}
			Log(Level.INFO, found.Count + " descriptors fit in " + location);
			return (Descriptor[])found.ToArray(typeof(Descriptor));
		}

		private static bool Fits(string list, string value)
		{
			if(value == null || list.Trim().Length == 0)
				return true;
			foreach(string item in list.Split(','))
				if(item.Trim() == "*" || String.Compare(item.Trim(), value.Trim(), true) == 0)
					return true;
			return false;
		}

		private static void Log(Level level, string message)
		{
			if(Logger != null)
				Logger.Log(level, message);
		}
	}
}

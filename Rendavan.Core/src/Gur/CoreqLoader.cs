///////////////////////////////////////////////////////////////////////////////
// CoreqLoader class
// Reads the co-requisite names from a package descriptor.
///////////////////////////////////////////////////////////////////////////////
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Rendavan.Util.Log;

namespace Rendavan.Gur
{
	public class CoreqLoader
	{
		private XPathDocument doc;
		private string file = null;
		private string[] coreqNames = null;

		private static RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Loading happens in the constructor. If the file is missing, only a log entry is made and
		/// CoreqNames stays null.
		/// </summary>
		public CoreqLoader(string decriptorPath)
		{
			file = decriptorPath;
			LoadDescriptorCoreqs();
		}

		private void LoadDescriptorCoreqs()
		{
			FileInfo info = new FileInfo(file);
			if (info.Exists)
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are parsed, but with no resolver, external references are not fetched.
				settings.DtdProcessing = DtdProcessing.Parse;
				settings.XmlResolver = null;
				using (FileStream stream = File.OpenRead(file))
				using (XmlReader reader = XmlReader.Create(stream, settings))
					doc = new XPathDocument(reader);

				// This selects every _Coreq element at any depth. An element with no name
				// attribute yields an empty string.
				XPathNavigator[] coreqs = GetMultipleValues("//_Coreq");
				coreqNames = new string[coreqs.Length];
				for (int k = 0; k < coreqs.Length; k++)
					coreqNames[k] = coreqs[k].GetAttribute("name", coreqs[k].NamespaceURI);
			}
			else
				logger.Severe("can not find descriptor!");
		}

		/// <summary>
		/// After each MoveNext, CurrentPosition is 1-based, so the index subtracts 1. Current is
		/// cloned because the iterator reuses that navigator as it moves.
		/// </summary>
		private XPathNavigator[] GetMultipleValues(string xPath)
		{
			XPathNavigator navigator = doc.CreateNavigator();
			XPathExpression expression = navigator.Compile(xPath);
			XPathNodeIterator iterator = navigator.Select(expression);
			XPathNavigator[] values = new XPathNavigator[iterator.Count];
			while (iterator.CurrentPosition < iterator.Count)
			{
				iterator.MoveNext();
				values[iterator.CurrentPosition - 1] = iterator.Current.Clone();
			}
			return values;
		}

		public string[] CoreqNames
		{
			get { return coreqNames; }
		}

		/// <summary>
		/// Loads one fixed descriptor path and discards the names it reads.
		/// </summary>
		public static void Main(string[] args)
		{
			string[] names = new CoreqLoader("D:\\coreq\\pBE4B_Package A\\pBE4B_Package A.xml").CoreqNames;
		}
	}
}

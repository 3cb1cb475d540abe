// Stand-in for the maker's support-center client library (Telrevex.Helpcenter.Quest), written
// from its callers. Protocol with the selection server (stubs/SupportCenter):
//   request:  GET <selection url>?mtm=..&os=..&lang=..&level=..
//   answer:   200 with <QuestResponse rc="0"><Descriptor url="https://.../x.xml" size="123"/>...
//             </QuestResponse>; rc other than 0 is a return code (77: machine type too long);
//             301 or 302/307 with Location: moved; 503 with Retry-After seconds: unavailable;
//             404: nothing answers the selection there.
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Util.Log;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// Asks the selection server which package descriptors fit this machine and keeps its answer
	/// in a response file.
	/// </summary>
	public class QuestResponse
	{
		private ILogger logger;
		private int progress = 0;
		private string responseFile;

		public ILogger Logger
		{
			set { logger = value; }
		}

		/// <summary>
		/// Percent of the request done.
		/// </summary>
		public int Progress
		{
			get { return progress; }
		}

		/// <summary>
		/// Sends the selection request and writes the answer to responseFileName.
		/// </summary>
		public void RunQuest(string url, string mtm, string os, string osLang, string clientLevel,
			ConnectionSettingsBean connection, string responseFileName, string[] certificates)
		{
			progress = 0;
			string query = url + (url.IndexOf('?') < 0 ? "?" : "&") + "mtm=" + Uri.EscapeDataString(mtm + "")
				+ "&os=" + Uri.EscapeDataString(os + "") + "&lang=" + Uri.EscapeDataString(osLang + "")
				+ "&level=" + Uri.EscapeDataString(clientLevel + "");
			Log("Selection request: " + query);
			HttpsResponse response = new HttpsRequest(query, connection, certificates, null).GetResponse();
			progress = 50;
			try
			{
				switch ((int)response.StatusCode)
				{
					case 200:
						break;
					case 301:
						throw new MovedPermanentlyException(response.Headers["Location"]);
					case 302:
					case 307:
						throw new MovedTemporarilyException(response.Headers["Location"]);
					case 503:
						ServiceUnavailableException unavailable = new ServiceUnavailableException();
						unavailable.Time = int.Parse(response.Headers["Retry-After"]);
						throw unavailable;
					case 404:
						throw new NoResultsFoundException("No selection service at " + url);
					default:
						throw new UnknownException("The selection server answered " + (int)response.StatusCode);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(responseFileName));
				using (Stream input = response.GetResponseStream())
				using (FileStream output = new FileStream(responseFileName, FileMode.Create))
					input.CopyTo(output);
			}
			finally
			{
				response.Close();
			}
			responseFile = responseFileName;
			XmlDocument doc = Load();
			int rc = int.Parse(doc.DocumentElement.GetAttribute("rc"));
			progress = 100;
			if (rc != 0)
				throw new ReturnCodeException(rc);
		}

		/// <summary>
		/// The descriptors of the last answer, keyed by their Url.
		/// </summary>
		public SortedList GetDescriptors()
		{
			SortedList list = new SortedList();
			foreach (XmlElement e in Load().DocumentElement.GetElementsByTagName("Descriptor"))
			{
				Descriptor d = new Descriptor();
				d.Url = e.GetAttribute("url");
				d.FileName = d.Url.Substring(d.Url.LastIndexOf('/') + 1);
				d.Size = long.Parse(e.GetAttribute("size"));
				list[d.Url] = d;
			}
			return list;
		}

		/// <summary>
		/// Logs the descriptors of the last answer.
		/// </summary>
		public void ShowDescriptors()
		{
			foreach (Descriptor d in GetDescriptors().Values)
				Log("Descriptor " + d.Url + " (" + d.Size + " bytes)");
		}

		private XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(responseFile);
			}
			catch (XmlException e)
			{
				throw new UnknownException("The selection server's answer is not readable: " + e.Message);
			}
			return doc;
		}

		private void Log(string message)
		{
			if (logger != null)
				logger.Log(LoggingLevel.INFO, message);
		}
	}
}

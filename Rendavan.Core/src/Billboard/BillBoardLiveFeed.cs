/*
 * Fetches an XML billboard feed and answers image and link lookups from it for each billboard
 * step. GetLiveFeed must run first: it downloads the feed to a local file only when the user's
 * registry language is ENU, then loads it into the shared XmlDocument, and any failure sets that
 * document to null. GetRemoteImage and GetUrlCmd turn a step into an XPath and call GetNodeText.
 * GetNodeText tries the OS-language entry, then the node's default language, and returns null when
 * nothing matches.
 */
using System;
using System.Xml;
using Microsoft.Win32;

using Rendavan.Environment;
using Rendavan.FileDownloader;
using Rendavan.Util.Log;
using Rendavan.Nls;

namespace Rendavan.Billboard
{	
	public class BillboardLiveFeed
	{
		const string RootTag = "Settings";
		const string RegistrationTag = "Settings/Registration";
		const string ImagesTag = "/Images";
		const string ImageTag = "Image";

		const string SearchingBillboardTypeTag = "Settings/Billboards/Billboard[@type=\"SEARCHING\"]";
		const string DownloadingBillboardTypeTag = "Settings/Billboards/Billboard[@type=\"DOWNLOADING\"]";
		const string UrlTag = "/URL";
		const string LinkTag = "Link";

		private string localLiveFeed = 
			EnvironmentManager.InstallDirectory + "session\\billboard\\livefeed.xml";
		private XmlDocument doc = new XmlDocument();

		public BillboardLiveFeed()
		{
        }

		/// <summary>
		/// Language id matched against the entries' id attributes; it is not the registry value
		/// that GetLiveFeed checks.
		/// </summary>
		private string GetOSLang()
		{
			return NlsResources.Instance.OsLanguage;
		}

        public void GetLiveFeed()
        {
            try
            {
                bool isFin = false;
                string osLang = null;
                // A missing Control Panel or International key throws here, and the catch below
                // handles it.
                using (RegistryKey panel = Registry.CurrentUser.OpenSubKey("Control Panel"))
                using (RegistryKey international = panel.OpenSubKey("International"))
                    osLang = international.GetValue("sLanguage") as string;
                // For any language but ENU nothing is downloaded or parsed, so doc keeps its
                // earlier content, and lookups on an empty document return null.
                if (osLang != null && osLang.ToUpper() == "ENU") GeneralDownloader.Download(EnvironmentManager.Instance.LiveFeed, localLiveFeed, out isFin);
			    if(isFin)
				    ParseLiveFeed();
            }
            catch (Exception e)
            {
                // Once doc is null, every later GetNodeText call returns null.
                doc = null;
                RendavanLogger.Instance.Severe("error in parse billboard live feed: \n" + e.Message);
            }
		}

		private void ParseLiveFeed()
		{
			// With no resolver, Load fetches no external DTDs or entities.
			doc.XmlResolver = null;
			doc.Load(localLiveFeed);
		}

		private string GetInnerWithLang(XmlNode imagesNode, string lang, string subTag)
		{
			XmlNode langNode = imagesNode.SelectSingleNode(subTag + "[@id=\"" + lang + "\"]");
			if(langNode != null)
				return langNode.InnerText.Trim();
			else
				return null;
		}

		private string GetNodeText(string typeTag, string subTag)
		{
            if (doc != null)
            {
                XmlNode imagesNode = doc.SelectSingleNode(typeTag);
                if (imagesNode != null)
                {
                    string iText = GetInnerWithLang(imagesNode, GetOSLang(), subTag);
                    if (iText == null)
                    {
                        // Falls back to the language named in the node's default attribute; if
                        // that attribute is absent, this line throws.
                        string defLang = imagesNode.Attributes["default"].InnerText;
                        return GetInnerWithLang(imagesNode, defLang, subTag);
                    }
                    else
                        return iText;
                }
            }
			return null;
		}


		public string GetRemoteImage(BillBoardStep step)
		{
			switch(step)
			{
				case BillBoardStep.REGISTERING:
					return GetNodeText(RegistrationTag+ImagesTag, ImageTag);
				case BillBoardStep.DOWNLOADING:
					return GetNodeText(DownloadingBillboardTypeTag+ImagesTag, ImageTag);
				case BillBoardStep.SEARCHING:
					return GetNodeText(SearchingBillboardTypeTag+ImagesTag, ImageTag);
				default:
					return null;
			}
		}

		/// <summary>
		/// Registration has no link entry, so only SEARCHING and DOWNLOADING yield a URL.
		/// </summary>
		public string GetUrlCmd(BillBoardStep step)
		{
			switch(step)
			{
				case BillBoardStep.DOWNLOADING:
					return GetNodeText(DownloadingBillboardTypeTag+UrlTag, LinkTag);
				case BillBoardStep.SEARCHING:
                    return GetNodeText(SearchingBillboardTypeTag+UrlTag, LinkTag);
				default:
					return null;
			}
		}

		/// <summary>
		/// Parses a fixed local file without downloading, then prints each step's image and link;
		/// the REGISTERING link is null and prints an empty line.
		/// </summary>
		public static void Main(string[] args)
		{
			BillboardLiveFeed blf = new BillboardLiveFeed();
			blf.localLiveFeed = "d:\\billboard\\livefeed.xml";
			blf.ParseLiveFeed();
			Console.WriteLine(blf.GetRemoteImage(BillBoardStep.REGISTERING));
			Console.WriteLine(blf.GetRemoteImage(BillBoardStep.SEARCHING));
			Console.WriteLine(blf.GetRemoteImage(BillBoardStep.DOWNLOADING));
			
			Console.WriteLine(blf.GetUrlCmd(BillBoardStep.REGISTERING));
			Console.WriteLine(blf.GetUrlCmd(BillBoardStep.SEARCHING));
			Console.WriteLine(blf.GetUrlCmd(BillBoardStep.DOWNLOADING));
		}
	}
}

// Stand-in for the maker's downloader library (Telrevex.FileDownloader): the HTTPS request that
// its downloader and the support-center client share, with the certificate-domain check.
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Telrevex.ConnectionSettings;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// One HTTPS request through the connection bean's proxy. The server's certificate is trusted
	/// when its name is one of the domains or ends with "." and one of them.
	/// </summary>
	public class HttpsRequest
	{
		private string[] domains;
		private bool rejected = false;
		private HttpWebRequest request;

		public HttpsRequest(string url, ConnectionSettingsBean connection, string[] domains, string userAgent)
		{
			this.domains = domains;
			request = (HttpWebRequest)WebRequest.Create(url);
			request.AllowAutoRedirect = false;
			if (connection != null)
				request.Proxy = connection.GetWebProxy();
			if (userAgent != null && userAgent != string.Empty)
				request.UserAgent = userAgent;
			request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Validate);
		}

		public HttpWebRequest Request
		{
			get { return request; }
		}

		/// <summary>
		/// Sends the request. An HTTP error status is returned as a response; a rejected
		/// certificate throws CertificateValidationException and no answer at all ConnectException.
		/// </summary>
		public HttpWebResponse GetResponse()
		{
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				if (rejected)
					throw new CertificateValidationException("The certificate of " + request.RequestUri.Host + " is not issued to a trusted domain.");
				if (e.Response != null)
					return (HttpWebResponse)e.Response;
				throw new ConnectException("Cannot connect to " + request.RequestUri.GetLeftPart(UriPartial.Authority) + ": " + e.Message, e);
			}
		}

		private bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			rejected = !IsTrusted(certificate, domains);
			return !rejected;
		}

		/// <summary>
		/// True when the certificate is issued to one of the domains or to a host under one.
		/// </summary>
		public static bool IsTrusted(X509Certificate certificate, string[] domains)
		{
			string name = new X509Certificate2(certificate).GetNameInfo(X509NameType.DnsName, false);
			if (name != null && domains != null)
			{
				foreach (string domain in domains)
				{
					string d = domain.Trim().ToLower();
					if (d != string.Empty && (name.ToLower() == d || name.ToLower().EndsWith("." + d)))
						return true;
				}
			}
			return false;
		}
	}
}

// Stand-in for the maker's downloader library (Telrevex.FileDownloader): the HTTPS request that
// its downloader and the support-center client share, with the certificate-domain check, sent
// directly, through an HTTP proxy or through a SOCKS 5 server.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Telrevex.ConnectionSettings;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// One HTTPS request through the connection bean's proxy or SOCKS server. The server's
	/// certificate is trusted when its name is one of the domains or ends with "." and one of them.
	/// </summary>
	public class HttpsRequest
	{
		private ConnectionSettingsBean connection;
		private string[] domains;
		private bool rejected = false;
		private HttpWebRequest request;

		public HttpsRequest(string url, ConnectionSettingsBean connection, string[] domains, string userAgent)
		{
			this.connection = connection;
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
		public HttpsResponse GetResponse()
		{
			if (connection != null && connection.ConnectionType == CONNECTION_TYPE.SOCKS_CONFIGPROXY)
				return GetSocksResponse();
			try
			{
				return new HttpsResponse((HttpWebResponse)request.GetResponse());
			}
			catch (WebException e)
			{
				if (rejected)
					throw new CertificateValidationException("The certificate of " + request.RequestUri.Host + " is not issued to a trusted domain.");
				if (e.Response != null)
					return new HttpsResponse((HttpWebResponse)e.Response);
				throw new ConnectException("Cannot connect to " + request.RequestUri.GetLeftPart(UriPartial.Authority) + ": " + e.Message, e);
			}
		}

		/// <summary>
		/// Sends the request through the bean's SOCKS 5 server: CONNECT to the URL's host and port,
		/// TLS for an https URL, then the request with the method and headers set on Request.
		/// </summary>
		private HttpsResponse GetSocksResponse()
		{
			Uri uri = request.RequestUri;
			TcpClient client;
			try
			{
				client = new TcpClient(connection.ProxyHost, connection.ProxyPort);
			}
			catch (SocketException e)
			{
				throw new SocksConnectionException("The SOCKS server cannot be reached.", e);
			}
			try
			{
				Stream stream = Connect(client.GetStream(), uri);
				if (uri.Scheme == Uri.UriSchemeHttps)
				{
					SslStream ssl = new SslStream(stream, false, new RemoteCertificateValidationCallback(Validate));
					ssl.AuthenticateAsClient(uri.Host);
					stream = ssl;
				}
				byte[] bytes = Encoding.ASCII.GetBytes(request.Method + " " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Authority
					+ "\r\nConnection: close\r\n" + request.Headers.ToString());
				stream.Write(bytes, 0, bytes.Length);
				return new HttpsResponse(client, stream);
			}
			catch (Exception e)
			{
				client.Close();
				if (rejected)
					throw new CertificateValidationException("The certificate of " + uri.Host + " is not issued to a trusted domain.");
				if (e is IOException || e is System.Security.Authentication.AuthenticationException)
					throw new ConnectException("Cannot connect to " + uri.GetLeftPart(UriPartial.Authority) + " through the SOCKS server: " + e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// SOCKS 5 greeting, user name and password when the bean has them, and CONNECT to the host.
		/// </summary>
		private Stream Connect(NetworkStream stream, Uri uri)
		{
			bool login = connection.User != null && connection.User != string.Empty;
			Exchange(stream, new byte[] { 5, 1, (byte)(login ? 2 : 0) }, 2);
			if (login)
			{
				byte[] user = Encoding.ASCII.GetBytes(connection.User);
				byte[] password = Encoding.ASCII.GetBytes(connection.Password);
				MemoryStream auth = new MemoryStream();
				auth.WriteByte(1);
				auth.WriteByte((byte)user.Length);
				auth.Write(user, 0, user.Length);
				auth.WriteByte((byte)password.Length);
				auth.Write(password, 0, password.Length);
				if (Exchange(stream, auth.ToArray(), 2)[1] != 0)
					throw new SocksConnectionException("The SOCKS server refused the user name and password.");
			}
			byte[] host = Encoding.ASCII.GetBytes(uri.Host);
			MemoryStream connect = new MemoryStream();
			connect.Write(new byte[] { 5, 1, 0, 3, (byte)host.Length }, 0, 5);
			connect.Write(host, 0, host.Length);
			connect.WriteByte((byte)(uri.Port >> 8));
			connect.WriteByte((byte)uri.Port);
			byte[] reply = Exchange(stream, connect.ToArray(), 4);
			if (reply[1] != 0)
				throw new SocksConnectionException("The SOCKS server could not connect to " + uri.Authority + " (" + reply[1] + ").");
			// The bound address that follows: 4 bytes (IPv4), 16 (IPv6) or a length and a name, then the port.
			int rest = reply[3] == 1 ? 4 : (reply[3] == 4 ? 16 : stream.ReadByte());
			Read(stream, rest + 2);
			return stream;
		}

		private static byte[] Exchange(NetworkStream stream, byte[] request, int answer)
		{
			stream.Write(request, 0, request.Length);
			byte[] reply = Read(stream, answer);
			if (reply[1] == 0xFF)
				throw new SocksConnectionException("The SOCKS server accepts no offered login method.");
			return reply;
		}

		private static byte[] Read(Stream stream, int count)
		{
			byte[] bytes = new byte[count];
			for (int done = 0; done < count; )
			{
				int read = stream.Read(bytes, done, count - done);
				if (read <= 0)
					throw new SocksConnectionException("The SOCKS server closed the connection.");
				done += read;
			}
			return bytes;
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

	/// <summary>
	/// The answer to an HttpsRequest: its status, headers and body, read from the web response or
	/// from a connection through a SOCKS server (the status line and headers at once, the body as
	/// the rest of the connection). Closing it closes the connection.
	/// </summary>
	public class HttpsResponse : IDisposable
	{
		private IDisposable connection;
		private Stream stream;
		private HttpStatusCode status;
		private WebHeaderCollection headers = new WebHeaderCollection();

		internal HttpsResponse(HttpWebResponse response)
		{
			connection = response;
			stream = response.GetResponseStream();
			status = response.StatusCode;
			headers = response.Headers;
		}

		internal HttpsResponse(TcpClient client, Stream stream)
		{
			connection = client;
			this.stream = stream;
			string[] statusLine = ReadLine(stream).Split(' ');
			if (statusLine.Length < 2)
				throw new IOException("The server closed the connection without an answer.");
			status = (HttpStatusCode)int.Parse(statusLine[1]);
			for (string line = ReadLine(stream); line != string.Empty; line = ReadLine(stream))
				headers.Add(line);
		}

		public HttpStatusCode StatusCode
		{
			get { return status; }
		}

		public WebHeaderCollection Headers
		{
			get { return headers; }
		}

		public Stream GetResponseStream()
		{
			return stream;
		}

		public void Close()
		{
			connection.Dispose();
		}

		public void Dispose()
		{
			Close();
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) != -1 && b != '\n')
			{
				if (b != '\r')
					line.Append((char)b);
			}
			return line.ToString();
		}
	}
}

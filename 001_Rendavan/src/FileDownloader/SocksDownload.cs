using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Telrevex.FileDownloader;
using Telrevex.ConnectionSettings;

namespace Rendavan.FileDownloader
{
	/// <summary>
	/// Downloads a file over HTTPS through the connection bean's SOCKS 5 server: the server opens
	/// the connection to the host, and the request is sent over it.
	/// </summary>
	public class SocksDownload : HttpsDownload
	{
		public SocksDownload(ConnectionSettingsBean conn) : base(conn)
		{
		}

		protected override void Receive(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			Uri uri = new Uri(fileInfo.Bean.ServerPath);
			TcpClient client;
			try
			{
				client = new TcpClient(connectionBean.ProxyHost, connectionBean.ProxyPort);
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
					try
					{
						ssl.AuthenticateAsClient(uri.Host);
					}
					catch (System.Security.Authentication.AuthenticationException)
					{
						throw new CertificateValidationException("The certificate of " + uri.Host + " is not issued to a trusted domain.");
					}
					stream = ssl;
				}
				string request = method + " " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Authority + "\r\n"
					+ (fileInfo.DownloadSize > 0 ? "Range: bytes=" + fileInfo.DownloadSize + "-\r\n" : "")
					+ (userAgent != null && userAgent != string.Empty ? USER_AGENT + ": " + userAgent + "\r\n" : "")
					+ "Connection: close\r\n\r\n";
				byte[] bytes = Encoding.ASCII.GetBytes(request);
				stream.Write(bytes, 0, bytes.Length);
				responseStatus = int.Parse(ReadLine(stream).Split(' ')[1]);
				while (ReadLine(stream) != string.Empty)
				{
				}
				Write(stream, fileInfo, downDelegate);
			}
			catch (IOException e)
			{
				throw new ConnectException("The connection through the SOCKS server failed: " + e.Message, e);
			}
			finally
			{
				client.Close();
			}
		}

		/// <summary>
		/// SOCKS 5 greeting, user name and password when the bean has them, and CONNECT to the host.
		/// </summary>
		private Stream Connect(NetworkStream stream, Uri uri)
		{
			bool login = connectionBean.User != null && connectionBean.User != string.Empty;
			Exchange(stream, new byte[] { 5, 1, (byte)(login ? 2 : 0) }, 2);
			if (login)
			{
				byte[] user = Encoding.ASCII.GetBytes(connectionBean.User);
				byte[] password = Encoding.ASCII.GetBytes(connectionBean.Password);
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

		private bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			return HttpsRequest.IsTrusted(certificate, certificates);
		}
	}
}

// Stand-in for the support-center server: a small HTTPS server on this machine's loopback. It
// answers the selection request from a folder of packages and serves their files:
//   GET /packages/<path>                      a file under the folder (Range: bytes=N- resumes)
//   GET <any other path>?mtm=&os=&lang=&level= the descriptors (*.xml under the folder) whose
//       _SupportedSystems, _OS and _OSLang values (when present; * is a wildcard) match the
//       machine type (or its first 4 characters), OS and language, as
//       <QuestResponse rc="0"><Descriptor url="https://host/packages/a/a.xml" size="n"/></QuestResponse>.
//       A machine type longer than 7 characters gets rc 77.
// Options make it answer every selection request with a return code (-rc N), 503 with
// Retry-After (-unavailable SECONDS) or 301 to another address (-moved URL; the path of URL is
// then answered normally).
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace SupportCenter
{
	/// <summary>
	/// The support-center selection and package server.
	/// </summary>
	public class SupportCenterServer
	{
		private string root;
		private TcpListener listener;
		private X509Certificate2 certificate;
		private int returnCode = 0;
		private int retryAfter = 0;
		private string movedTo = null;

		public SupportCenterServer(string root, int port, string certificateFile)
		{
			this.root = Path.GetFullPath(root);
			certificate = new X509Certificate2(certificateFile, "");
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		/// <summary>
		/// The port listened on (the one given, or the one picked for port 0).
		/// </summary>
		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// A non-zero code sent to every selection request.
		/// </summary>
		public int ReturnCode
		{
			get { return returnCode; }
			set { returnCode = value; }
		}

		/// <summary>
		/// Seconds sent with 503 to every selection request; 0 answers normally.
		/// </summary>
		public int RetryAfter
		{
			get { return retryAfter; }
			set { retryAfter = value; }
		}

		/// <summary>
		/// The address that selection requests at any other path are sent to with 301.
		/// </summary>
		public string MovedTo
		{
			get { return movedTo; }
			set { movedTo = value; }
		}

		public void Start()
		{
			listener.Start();
			Thread thread = new Thread(new ThreadStart(Accept));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(new WaitCallback(Serve), client);
				}
			}
			catch (SocketException)
			{
				// The listener was stopped.
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Serve(object state)
		{
			TcpClient client = (TcpClient)state;
			try
			{
				SslStream ssl = new SslStream(client.GetStream());
				ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
				string[] request = ReadLine(ssl).Split(' ');
				string range = null;
				string host = "localhost:" + Port;
				for (string line = ReadLine(ssl); line != string.Empty; line = ReadLine(ssl))
				{
					int colon = line.IndexOf(':');
					string name = line.Substring(0, colon).Trim().ToLower();
					if (name == "range")
						range = line.Substring(colon + 1).Trim();
					else if (name == "host")
						host = line.Substring(colon + 1).Trim();
				}
				Uri uri = new Uri("https://" + host + request[1]);
				Console.WriteLine(request[0] + " " + uri);
				if (uri.AbsolutePath.StartsWith("/packages/"))
					SendFile(ssl, request[0], Uri.UnescapeDataString(uri.AbsolutePath.Substring(10)), range);
				else
					Select(ssl, uri);
				ssl.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine("Request failed: " + e.Message);
			}
			finally
			{
				client.Close();
			}
		}

		private void Select(Stream ssl, Uri uri)
		{
			if (movedTo != null && new Uri(movedTo).AbsolutePath != uri.AbsolutePath)
			{
				Send(ssl, "301 Moved Permanently", "Location: " + movedTo + "\r\n", new byte[0], 0);
				return;
			}
			if (retryAfter > 0)
			{
				Send(ssl, "503 Service Unavailable", "Retry-After: " + retryAfter + "\r\n", new byte[0], 0);
				return;
			}
			string mtm = Query(uri, "mtm");
			int rc = returnCode != 0 ? returnCode : (mtm.Length > 7 ? 77 : 0);
			StringBuilder xml = new StringBuilder("<QuestResponse rc=\"" + rc + "\">\n");
			if (rc == 0)
			{
				foreach (string file in Directory.GetFiles(root, "*.xml", SearchOption.AllDirectories))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(file);
					if (Matches(doc, "_SupportedSystems", mtm.Length > 4 ? mtm.Substring(0, 4) : mtm, mtm)
						&& Matches(doc, "_OS", Query(uri, "os"), null) && Matches(doc, "_OSLang", Query(uri, "lang"), null))
					{
						string path = file.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
						xml.Append("<Descriptor url=\"https://" + uri.Authority + "/packages/" + SecurityElement(path)
							+ "\" size=\"" + new FileInfo(file).Length + "\"/>\n");
					}
				}
			}
			xml.Append("</QuestResponse>\n");
			byte[] body = Encoding.UTF8.GetBytes(xml.ToString());
			Send(ssl, "200 OK", "Content-Type: text/xml\r\n", body, body.Length);
		}

		/// <summary>
		/// True when the descriptor has no such rule, or one of its values matches one of the
		/// given values.
		/// </summary>
		private static bool Matches(XmlDocument doc, string rule, string value, string other)
		{
			XmlNodeList nodes = doc.SelectNodes("//" + rule + "/*");
			if (nodes.Count == 0)
				return true;
			foreach (XmlNode node in nodes)
			{
				Regex pattern = new Regex("^" + Regex.Escape(node.InnerText.Trim()).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
				if (pattern.IsMatch(value) || (other != null && pattern.IsMatch(other)))
					return true;
			}
			return false;
		}

		private void SendFile(Stream ssl, string method, string path, string range)
		{
			string file = Path.GetFullPath(Path.Combine(root, path));
			if (!file.StartsWith(root) || !File.Exists(file))
			{
				Send(ssl, "404 Not Found", "", new byte[0], 0);
				return;
			}
			byte[] data = File.ReadAllBytes(file);
			int offset = 0;
			if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
				offset = Math.Min(int.Parse(range.Substring(6, range.Length - 7)), data.Length);
			string status = offset > 0 ? "206 Partial Content" : "200 OK";
			string headers = "Content-Type: application/octet-stream\r\n" + (offset > 0
				? "Content-Range: bytes " + offset + "-" + (data.Length - 1) + "/" + data.Length + "\r\n" : "");
			byte[] part = new byte[data.Length - offset];
			Array.Copy(data, offset, part, 0, part.Length);
			Send(ssl, status, headers, method == "HEAD" ? new byte[0] : part, part.Length);
		}

		private static void Send(Stream ssl, string status, string headers, byte[] body, int length)
		{
			byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + headers
				+ "Content-Length: " + length + "\r\nConnection: close\r\n\r\n");
			ssl.Write(head, 0, head.Length);
			ssl.Write(body, 0, body.Length);
			ssl.Flush();
		}

		private static string Query(Uri uri, string name)
		{
			foreach (string pair in uri.Query.TrimStart('?').Split('&'))
			{
				if (pair.StartsWith(name + "="))
					return Uri.UnescapeDataString(pair.Substring(name.Length + 1));
			}
			return "";
		}

		private static string SecurityElement(string path)
		{
			return System.Security.SecurityElement.Escape(Uri.EscapeUriString(path));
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

		/// <summary>
		/// SupportCenter.exe -root FOLDER [-port 8443] [-cert FILE.pfx] [-rc N]
		/// [-unavailable SECONDS] [-moved URL]
		/// </summary>
		public static void Main(string[] args)
		{
			string folder = ".";
			int port = 8443;
			string cert = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localhost.pfx");
			SupportCenterServer server = null;
			int rc = 0, retry = 0;
			string moved = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "-root": folder = args[i + 1]; break;
					case "-port": port = int.Parse(args[i + 1]); break;
					case "-cert": cert = args[i + 1]; break;
					case "-rc": rc = int.Parse(args[i + 1]); break;
					case "-unavailable": retry = int.Parse(args[i + 1]); break;
					case "-moved": moved = args[i + 1]; break;
				}
			}
			server = new SupportCenterServer(folder, port, cert);
			server.ReturnCode = rc;
			server.RetryAfter = retry;
			server.MovedTo = moved;
			server.Start();
			Console.WriteLine("Support center serving " + server.root + " on https://localhost:" + server.Port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}

using Telrevex.ConnectionSettings;

namespace Rendavan.FileDownloader
{
	/// <summary>
	/// Downloads a file over HTTPS through the connection bean's SOCKS 5 server: the request that
	/// HttpsDownload sends goes through the server, which opens the connection to the host.
	/// </summary>
	public class SocksDownload : HttpsDownload
	{
		public SocksDownload(ConnectionSettingsBean conn) : base(conn)
		{
		}
	}
}

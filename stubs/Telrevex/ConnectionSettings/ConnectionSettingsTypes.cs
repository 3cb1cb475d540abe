// Stand-in for the maker's connection-settings library (Telrevex.ConnectionSettings): the
// interface, bean, connection types and exceptions, written from their callers.
using System;

namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// How a server is reached: through a proxy found by an auto-configuration script, through a
	/// configured HTTP proxy (or directly when none is configured), or through a SOCKS server.
	/// </summary>
	public enum CONNECTION_TYPE
	{
		PROXY_AUTOSCRIPT,
		PROXY_CONFIGPROXY,
		SOCKS_CONFIGPROXY
	}

	/// <summary>
	/// Gives the way to connect to a URL.
	/// </summary>
	public interface IConnectionSettings
	{
		ConnectionSettingsBean GetConnectionForURL(string url);
	}

	/// <summary>
	/// The way to connect to one server: the connection type, the proxy or SOCKS server (ProxyHost
	/// null means a direct connection) and the credentials for it.
	/// </summary>
	public class ConnectionSettingsBean
	{
		private CONNECTION_TYPE connectionType = CONNECTION_TYPE.PROXY_CONFIGPROXY;
		private string proxyHost;
		private int proxyPort;
		private string user = "";
		private string password = "";
		private bool storeCredentials;

		public CONNECTION_TYPE ConnectionType
		{
			get { return connectionType; }
			set { connectionType = value; }
		}

		public string ProxyHost
		{
			get { return proxyHost; }
			set { proxyHost = value; }
		}

		public int ProxyPort
		{
			get { return proxyPort; }
			set { proxyPort = value; }
		}

		public string User
		{
			get { return user; }
			set { user = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// True when the user asked to save the credentials typed in the dialog.
		/// </summary>
		public bool StoreCredentials
		{
			get { return storeCredentials; }
			set { storeCredentials = value; }
		}

		/// <summary>
		/// The HTTP proxy for a web request, or null for a direct connection.
		/// </summary>
		public System.Net.IWebProxy GetWebProxy()
		{
			if (proxyHost == null || connectionType == CONNECTION_TYPE.SOCKS_CONFIGPROXY)
				return null;
			System.Net.WebProxy proxy = new System.Net.WebProxy(proxyHost, proxyPort);
			if (user != null && user != string.Empty)
				proxy.Credentials = new System.Net.NetworkCredential(user, password);
			return proxy;
		}
	}

	/// <summary>
	/// The proxy auto-configuration script could not be evaluated.
	/// </summary>
	public class AutoScriptEvaluationException : Exception
	{
		public AutoScriptEvaluationException(string msg) : base(msg) {}
	}

	/// <summary>
	/// The proxy refused the credentials MaxFail times.
	/// </summary>
	public class ProxyAuthenticationException : Exception
	{
		public ProxyAuthenticationException(string msg) : base(msg) {}
	}

	/// <summary>
	/// The user closed the proxy credentials dialog.
	/// </summary>
	public class ProxyAuthenticationCanceledException : Exception
	{
		public ProxyAuthenticationCanceledException(string msg) : base(msg) {}
	}

	/// <summary>
	/// The SOCKS server could not be reached or refused the connection.
	/// </summary>
	public class SocksConnectionException : Exception
	{
		public SocksConnectionException(string msg) : base(msg) {}
		public SocksConnectionException(string msg, Exception inner) : base(msg, inner) {}
	}

	/// <summary>
	/// The proxy server could not be reached.
	/// </summary>
	public class ProxyConnectionException : Exception
	{
		public ProxyConnectionException(string msg, Exception inner) : base(msg, inner) {}
	}
}

// Stand-in for the maker's connection-settings library (Telrevex.ConnectionSettings), written
// from its callers: finds how to reach a URL and asks for proxy credentials when the proxy wants
// them. The proxy comes from the https_proxy environment variable (http://host:port for an HTTP
// proxy, socks5://host:port for a SOCKS server); without it the connection is direct.
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Telrevex.Util.Log;

namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// Gives the connection bean for a URL, testing the proxy and asking for its credentials in a
	/// dialog, at most MaxFail times.
	/// </summary>
	public class ConnectionSettings : IConnectionSettings
	{
		private static bool showDialog = true;
		private ILogger logger;
		private IWin32Window owner;
		private Icon dialogIcon;
		private string dialogTitle = "Connection settings";
		private string dialogHeading = "The proxy server needs a user name and password.";
		private string dialogUser = "User";
		private string dialogPassword = "Password";
		private string dialogSavePassword = "Save password";
		private string dialogOk = "OK";
		private string dialogCancel = "Cancel";
		private int maxFail = 3;
		private string user = "";
		private string password = "";
		private string userAgent;

		/// <summary>
		/// False where no window may be shown (command line); a proxy that wants credentials then
		/// fails at once.
		/// </summary>
		public static bool ShowDialog
		{
			set { showDialog = value; }
		}

		public ILogger Logger { set { logger = value; } }
		public IWin32Window Owner { set { owner = value; } }
		public Icon DialogIcon { set { dialogIcon = value; } }
		public string DialogTitle { set { dialogTitle = value; } }
		public string DialogHeading { set { dialogHeading = value; } }
		public string DialogUser { set { dialogUser = value; } }
		public string DialogPassword { set { dialogPassword = value; } }
		public string DialogSavePassword { set { dialogSavePassword = value; } }
		public string DialogOk { set { dialogOk = value; } }
		public string DialogCancel { set { dialogCancel = value; } }
		public int MaxFail { set { maxFail = value; } }
		public string User { set { user = value; } }
		public string Password { set { password = value; } }
		public string UserAgent { set { userAgent = value; } }

		public ConnectionSettingsBean GetConnectionForURL(string url)
		{
			ConnectionSettingsBean bean = new ConnectionSettingsBean();
			bean.User = user;
			bean.Password = password;
			string proxy = System.Environment.GetEnvironmentVariable("https_proxy");
			if (proxy == null || proxy == string.Empty)
				proxy = System.Environment.GetEnvironmentVariable("HTTPS_PROXY");
			if (proxy == null || proxy == string.Empty)
			{
				Log("Direct connection to " + url);
				return bean;
			}
			Uri proxyUri = new Uri(proxy);
			bean.ProxyHost = proxyUri.Host;
			bean.ProxyPort = proxyUri.Port;
			if (proxyUri.Scheme.StartsWith("socks"))
			{
				bean.ConnectionType = CONNECTION_TYPE.SOCKS_CONFIGPROXY;
				try
				{
					new TcpClient(bean.ProxyHost, bean.ProxyPort).Close();
				}
				catch (SocketException e)
				{
					throw new SocksConnectionException("The SOCKS server " + proxy + " cannot be reached.", e);
				}
				Log("SOCKS server " + proxy + " for " + url);
				return bean;
			}
			for (int fail = 0; !ProxyAccepts(url, bean); fail++)
			{
				if (!showDialog || fail >= maxFail)
					throw new ProxyAuthenticationException("The proxy server " + proxy + " refused the credentials.");
				AskCredentials(bean);
			}
			Log("Proxy server " + proxy + " for " + url);
			return bean;
		}

		/// <summary>
		/// Sends a HEAD request for the URL through the proxy; false when the proxy answers 407.
		/// </summary>
		private bool ProxyAccepts(string url, ConnectionSettingsBean bean)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "HEAD";
			request.Proxy = bean.GetWebProxy();
			if (userAgent != null && userAgent != string.Empty)
				request.UserAgent = userAgent;
			request.ServerCertificateValidationCallback = delegate { return true; };
			try
			{
				request.GetResponse().Close();
			}
			catch (WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;
				if (response == null)
					throw new ProxyConnectionException("The proxy server cannot be reached.", e);
				response.Close();
				if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Shows the credentials dialog, on the owner's thread, and puts what the user typed into
		/// the bean.
		/// </summary>
		private void AskCredentials(ConnectionSettingsBean bean)
		{
			Control ownerControl = owner as Control;
			if (ownerControl != null && ownerControl.InvokeRequired)
			{
				Exception error = null;
				ownerControl.Invoke(new MethodInvoker(delegate
				{
					try
					{
						AskCredentials(bean);
					}
					catch (Exception e)
					{
						error = e;
					}
				}));
				if (error != null)
					throw error;
				return;
			}
			Form form = new Form();
			form.Text = dialogTitle;
			if (dialogIcon != null)
				form.Icon = dialogIcon;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ClientSize = new Size(320, 160);
			AddControl(form, new Label(), dialogHeading, 10, 10, 300);
			AddControl(form, new Label(), dialogUser, 10, 40, 95);
			TextBox userBox = (TextBox)AddControl(form, new TextBox(), bean.User, 110, 40, 200);
			AddControl(form, new Label(), dialogPassword, 10, 70, 95);
			TextBox passwordBox = (TextBox)AddControl(form, new TextBox(), "", 110, 70, 200);
			passwordBox.PasswordChar = '*';
			CheckBox save = (CheckBox)AddControl(form, new CheckBox(), dialogSavePassword, 10, 100, 300);
			form.AcceptButton = (Button)AddControl(form, new Button(), dialogOk, 150, 128, 75);
			((Button)form.AcceptButton).DialogResult = DialogResult.OK;
			form.CancelButton = (Button)AddControl(form, new Button(), dialogCancel, 235, 128, 75);
			((Button)form.CancelButton).DialogResult = DialogResult.Cancel;
			if (form.ShowDialog(owner) != DialogResult.OK)
				throw new ProxyAuthenticationCanceledException("The proxy credentials dialog was cancelled.");
			bean.User = userBox.Text;
			bean.Password = passwordBox.Text;
			bean.StoreCredentials = save.Checked;
		}

		private static Control AddControl(Form form, Control control, string text, int x, int y, int width)
		{
			control.Text = text;
			control.SetBounds(x, y, width, 24);
			form.Controls.Add(control);
			return control;
		}

		private void Log(string message)
		{
			if (logger != null)
				logger.Log(Level.FINER, message);
		}
	}
}

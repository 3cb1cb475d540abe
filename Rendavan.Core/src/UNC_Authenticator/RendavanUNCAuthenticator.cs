/*
 * Connects to and disconnects from a network share by setting up one UNC authenticator the first
 * time Connect is called, using environment settings and translated dialog strings, and then
 * passing each connect and disconnect to it. Connect must come before Disconnect, because the
 * connector is only created in Connect. Later Connect calls reuse that connector even when they
 * pass a different share name. Connect logs each failure by its type and rethrows it, while
 * Disconnect rethrows only connection failures and logs the rest.
 */
using System.Drawing;
using System;
using System.Windows.Forms;
using Rendavan.Environment;
using Rendavan.Nls;
using Rendavan.Engine;
using Rendavan.Gui.Util;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;
using Rendavan.Util.Log;

namespace Rendavan.UNC_Authenticator
{

	/// <summary>
	///  
	///   UNC Authenticator for RENDAVAN default implementation
	/// 
	/// </summary>
	public class RendavanUNCAuthenticator : IUncAuthenticator
	{
		private Telrevex.UNC_Authenticator.UNCAuthenticator connector = null;
		private string appName = "TVSUAPPLICATION";
		/// <summary>
		/// This is the fallback attempt count; the constructor resets it to 3 whenever the
		/// configured value can't be parsed.
		/// </summary>
		private int maxAttempts = 3;
		private Rendavan.Util.Log.RendavanLogger logger  = Rendavan.Util.Log.RendavanLogger.Instance;
		private Icon icon = ResourceManager.Icon;
		private string DIALOG_TITLE = NlsResources.Instance.TranslatedStrings["UNC_DIALOG_TITLE"];
		private string DIALOG_HEADING = NlsResources.Instance.TranslatedStrings["UNC_DIALOG_HEADING"];
		private string DIALOG_USER = NlsResources.Instance.TranslatedStrings["DIALOG_USER"];
		private string DIALOG_PASSWORD = NlsResources.Instance.TranslatedStrings["DIALOG_PSSWORD"];
		private string DIALOG_SAVE_PASSWORD = NlsResources.Instance.TranslatedStrings["DIALOG_SAVE_PSSWORD"];
		private string DIALOG_OK = NlsResources.Instance.TranslatedStrings.GetString("OK_TEXT");
		private string DIALOG_CANCEL = NlsResources.Instance.TranslatedStrings.GetString("CANCEL_TEXT");

		public RendavanUNCAuthenticator()
		{
			try		{
				// Int32.Parse throws on null or non-numeric text, and that exception goes to the
				// catch below.
				maxAttempts = Int32.Parse(EnvironmentManager.Instance.UNCMaxAttempts);
			}
			catch(Exception) {
				maxAttempts = 3;
				logger.Logger.Log(Telrevex.Util.Log.Level.SEVERE , "Error ocurred reading from Environment Manager property HttpsPackageRetryLimit");
			}
		}

		#region IUncAuthenticator Members

		void IUncAuthenticator.Connect(string shareName)
		{
			// A null name makes shareName.Equals throw NullReferenceException before anything is
			// logged.
			if (shareName.Equals("")) {
				logger.Logger.Log(Telrevex.Util.Log.Level.CRITICAL, "Share name can not be empty");
				throw new ConnectionFailureException("Share name can not be empty");
			}

			// The connector is built only once and its share name is fixed here, so on later calls
			// shareName only reaches the empty check and the log messages.
			if (connector == null){
				bool showDialog = false ;
				// The credentials dialog is turned on when the invoke style matches MANUAL without
				// regard to case; any other style leaves it off.
				if ( String.Compare(EnvironmentManager.Instance.InvokeStyle, "MANUAL", true) == 0 )
					showDialog = true;

				connector = new Telrevex.UNC_Authenticator.UNCAuthenticator(appName, shareName);
				Rendavan.UNC_Authenticator.WindowsCommandExecutor executor = new WindowsCommandExecutor();
				connector.Owner = ResourceManager.MainFrame as Form;
				connector.CommandExecutor = executor;
				connector.ShowDialog = showDialog;
				connector.MaxFail = maxAttempts;
				connector.DialogIcon  = icon;
				connector.DialogTitle = DIALOG_TITLE;
				connector.DialogHeading = DIALOG_HEADING;
				connector.DialogUser = DIALOG_USER;
				connector.DialogPassword = DIALOG_PASSWORD;
				connector.DialogSavePassword = DIALOG_SAVE_PASSWORD;
				connector.DialogOk = DIALOG_OK;
				connector.DialogCancel = DIALOG_CANCEL;
				connector.Logger = logger.Logger;
				connector.InstallDirectory = EnvironmentManager.InstallDirectory;
			}

			try {
				connector.Connect();
			}
			catch(ConnectionFailureException e) {
				logger.Logger.Log(Telrevex.Util.Log.Level.CRITICAL, "User Cancel the connection, or an error ocurred on the net");
				throw e;
			}
			catch(MaxAttemptException e) {
				logger.Logger.Log(Telrevex.Util.Log.Level.WARNING, "Maximum number of connection failure has been reach");
				throw e;
			}
			catch(NullReferenceApplicationIDException e) {
				logger.Logger.Log(Telrevex.Util.Log.Level.CRITICAL, "Application ID can not be null");
				throw e;
			}
			catch(NullReferenceShareNameException e) {
				logger.Logger.Log(Telrevex.Util.Log.Level.CRITICAL, "Share name can not be null");
				throw e;
			}
			catch(System.Exception e) {
				logger.Logger.Log(Telrevex.Util.Log.Level.CRITICAL, string.Format("System error while connecting to {0}", shareName));
				throw e;
			}
		}

		void IUncAuthenticator.Disconnect()
		{
			try		{
				connector.Disconnect();
			}
			catch(ConnectionFailureException) {
				// A failed disconnect is replaced by a new ConnectionFailureException built
				// without arguments. Other errors, including a null connector when Connect never
				// ran, are only logged.
				throw new Telrevex.UNC_Authenticator.ConnectionFailureException();
			}
			catch(System.Exception) {
				logger.Logger.Log(Telrevex.Util.Log.Level.SEVERE , "Error disconnecting from Local Repository");
			}
		}

		#endregion
	}
}

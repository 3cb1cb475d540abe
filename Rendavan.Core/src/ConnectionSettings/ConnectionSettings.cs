using System;
using System.Collections;
using System.Drawing;

using Telrevex.ConnectionSettings;
using Telrevex.Util.Log;
using Rendavan.Environment;
using Rendavan.Nls;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.ConnectionSettings
{
	/// <summary>
	/// Provides a base for connection settings to the environment manager. All
	/// calls to create or use GetConnectionSettings classes should be made from
	/// instances of this base class.
	/// </summary>
	public class ConnectionSettings : Telrevex.ConnectionSettings.IConnectionSettings
	{
	  private static Icon icon = ResourceManager.Icon;
	  
	  //Dialog strings
	  private static string DIALOG_TITLE=NlsResources.Instance.TranslatedStrings.GetString("CS_DIALOG_TITLE");
	  private static string DIALOG_HEADING=NlsResources.Instance.TranslatedStrings.GetString("CS_DIALOG_HEADING");
		
	  private static string DIALOG_USER=NlsResources.Instance.TranslatedStrings.GetString("DIALOG_USER");
	  private static string DIALOG_PASSWORD=NlsResources.Instance.TranslatedStrings.GetString("DIALOG_PSSWORD");
	  private static string DIALOG_SAVE_PASSWORD=NlsResources.Instance.TranslatedStrings.GetString("DIALOG_SAVE_PSSWORD");
		
	  private static string DIALOG_OK=NlsResources.Instance.TranslatedStrings.GetString("OK_TEXT");
	  private static string DIALOG_CANCEL=NlsResources.Instance.TranslatedStrings.GetString("CANCEL_TEXT");
	  
	  private static int maxAttempts = 3;
	  private static string user=EnvironmentManager.Instance.User.Trim();
	  private static string pssword=EnvironmentManager.Instance.Password.Trim();

	  private static RendavanLogger logger = RendavanLogger.Instance;
	  
	  private static Hashtable connectionList = new Hashtable();
	  
  	/// <summary>
  	/// Supplies per-host connection settings. After the first successful lookup for a host, the
  	/// result is cached for the life of the process.
  	/// </summary>
  	public ConnectionSettings()
  	{}

	/// <summary>
	/// If the CSMaxAttempts property cannot be parsed, the limit falls back to 3 attempts.
	/// </summary>
	public Telrevex.ConnectionSettings.ConnectionSettingsBean GetConnectionForURL(string url) 
	{ 
	  ConnectionSettingsBean settings=null;
	  try
	  {
		//Determine how many attempts to provide to user and connect
		maxAttempts=Int32.Parse(EnvironmentManager.Instance.CSMaxAttempts);
	  }
	  catch(Exception)
	  {     
		maxAttempts=3;
		logger.Logger.Log(Level.WARNING,"Error ocurred reading from Environment Manager property HttpsPackageRetryLimit");
		//Do nothing, just set to default of 3 retry attempts
	  }
      try
	  {
		//Get the host from the URL
		Uri uri =  new Uri(url); 
		// The cache key is the host only, so different URLs on the same host share one credential
		// bean.
		settings=(ConnectionSettingsBean)connectionList[uri.Host];
		//Check if settings for host have already been obtained
		if (settings==null)
		{
			logger.Logger.Log(Level.FINER,string.Format("Creating a new Connection Settings Bean instance to Host: {0}",uri.Host));
			Telrevex.ConnectionSettings.ConnectionSettings cs=new Telrevex.ConnectionSettings.ConnectionSettings();
			//Set the class properties
			cs.Logger=logger.Logger;
			cs.Owner=ResourceManager.MainFrame;
			cs.DialogIcon=icon;
    
			cs.DialogTitle=DIALOG_TITLE;
			cs.DialogHeading=DIALOG_HEADING;
    
			cs.DialogUser=DIALOG_USER;
			cs.DialogPassword=DIALOG_PASSWORD;
			cs.DialogSavePassword=DIALOG_SAVE_PASSWORD;
    
			cs.DialogOk=DIALOG_OK;
			cs.DialogCancel=DIALOG_CANCEL;
			cs.MaxFail=maxAttempts;
			cs.User=user;
			cs.Password=pssword;
			cs.UserAgent=EnvironmentManager.Instance.HTTPCustomHeader;
			settings=cs.GetConnectionForURL(url);
			// The last entered credentials become the defaults for the next new host. They are
			// persisted only when StoreCredentials is set.
			user=settings.User;
			pssword=settings.Password;
			if (settings.StoreCredentials)
			{
			  EnvironmentManager.Instance.User=settings.User;
			  EnvironmentManager.Instance.Password=settings.Password;
			}
			// A host added in between by another thread gets this bean. A later null-reference error
			// is rethrown as ConnectException, and other errors are rethrown as they are.
			connectionList[uri.Host]=settings;
		}
		else
			logger.Logger.Log(Level.FINER,string.Format("Connection settings bean found for {0}",uri.Host));
	  }
	  catch(Exception e)
	  {    
		logger.Logger.Log(Level.SEVERE,"An error ocurred getting a connection settings bean: ",e);
		if (e is System.NullReferenceException)
             throw new Telrevex.FileDownloader.ConnectException("An error ocurred trying to get a Connection Settings bean.");
		else
		  throw e;
	  }
	  return settings;
	}
  }
}

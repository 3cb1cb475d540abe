/*
 * Runs an unattended update pass from arguments of the form -search C|R|A -action
 * LIST|DOWNLOAD|INSTALL, with optional reboot, icon, scheduler and repository switches.
 * StartCommanLineParameters parses the arguments into instance fields and fetches the applicable
 * updates through the SDK singleton into the static updates array. It narrows that array through
 * the chain of FilterUpdate delegates and the install-order processor, then downloads or installs
 * it according to the action. The outcome appears as a system-tray balloon whose Application.Run
 * message loop keeps the process alive until a tray handler acts; launching disposes the icon and
 * opens the GUI that matches the action. A finally block may reboot the machine after a silent
 * install, and Main ignores the real command line.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Runtime.InteropServices;  
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using Rendavan.Sdk;
using Rendavan.Nls;
using Rendavan.Beans;
using Rendavan.Util.Log;
using Tvt.Notification;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui;
using Rendavan.Gui.Util;
using Rendavan.Environment;
using Rendavan.Coreq;

namespace Rendavan.CommandLine
{
	/// <summary>
	/// Parsed switches live in instance fields, while sdk, updates and parent are static and
	/// therefore shared by every instance in the process.
	/// </summary>
	public class CommandLineParameters
	{
		/// <summary>
		/// ValidateArguments compares these keywords and action values case-insensitively after
		/// trimming, and stores the search and action values upper-cased so that switch statements
		/// can match these constants exactly.
		/// </summary>
		private const string SEARCH = "-search";
		private const string CRITICAL = "C";
		private const string RECOMMENDED = "R";
		private const string ALL = "A";
		private const string ACTION = "-action";
		private const string LIST = "LIST";
		private const string DOWNLOAD = "DOWNLOAD";
		private const string INSTALL = "INSTALL";
		private const string REPOSITORY = "-repository";
		private const string SCHEDULER = "-scheduler";
		private const string NOREBOOT = "-noreboot";
		private const string NOICON = "-noicon";
		private const string INCLUDEREBOOTPACKAGES = "-includerebootpackages";
		/// <summary>
		/// Matched against Severity.Type.ToString() after both sides are upper-cased. SEVERITY9 is
		/// listed by C and R, is downloaded or installed only by R, and is excluded from DOWNLOAD
		/// and INSTALL in the A search.
		/// </summary>
		private const string SEVERITY1 = "Critical" ;
		private const string SEVERITY3 = "Optional" ;
		private const string SEVERITY9 = "Extra" ;

		
		private Rendavan.Util.Log.RendavanLogger rendavanLogger = Rendavan.Util.Log.RendavanLogger.Instance;
 		/// <summary>
 		/// Set by SearchForUpdates. Callers test it for null before ShutDownApplication because a
 		/// failure can happen before the search assigns it.
 		/// </summary>
 		private static Rendavan.Sdk.SuSdk sdk = null;
		/// <summary>
		/// Raw -search value from args[1], upper-cased at the end of ValidateArguments.
		/// FilterUpdatebySeverity recognises only C, R and A and rejects every update for any other
		/// value.
		/// </summary>
		private string searchMode = null;
		/// <summary>
		/// Raw -action value from args[3], upper-cased at the end of ValidateArguments so the LIST,
		/// DOWNLOAD and INSTALL switch cases and == tests match.
		/// </summary>
		private string notifyMethod = null;
		/// <summary>
		/// Reboot types defined
		/// </summary> 
		private string rebootType = ""; 
		/// <summary>
		/// Set only when -noreboot follows the -includerebootpackages value as the last argument.
		/// It vetoes the reboot in the finally block and is copied to GUIManager.noReboot for
		/// INSTALL.
		/// </summary>
		private bool noreboot = false;
		/// <summary>
		/// Set by -noicon anywhere from index 3 on, and only for INSTALL. It suppresses every
		/// balloon and is required for the automatic reboot.
		/// </summary>
		private bool noicon = false; 
		/// <summary>
		/// Together with arrRebootType, it lets INSTALL filters accept updates whose reboot type is
		/// not default.
		/// </summary>
		private bool includerebootpackages = false; 
		/// <summary>
		/// Set as a side effect of filtering when an INSTALL candidate has reboot type
		/// rebootrequired in any letter case. The general exception handler resets it to false.
		/// </summary>
		private bool rebootrequired = false;  
		/// <summary>
		/// Holds the exact names RebootForced, RebootRequired or Shutdown. ArrayList.Contains
		/// compares them case-sensitively against Reboot.Type.ToString().
		/// </summary>
		private ArrayList arrRebootType = new ArrayList();
			
		/// <summary>
		/// Set by -scheduler in args[4]. It skips the license notice in DownloadUpdates and
		/// DownloadAndInstallUpdates.
		/// </summary>
		private bool showSchedulerLic = false;
		/// <summary>
		/// SearchForUpdates fills it, FilterUpdates replaces it with the filtered and ordered
		/// subset, and the download or install call replaces it with the SDK result. The length of
		/// that final result decides which balloon is shown.
		/// </summary>
		private static Rendavan.Beans.Update[] updates = null; 
		/// <summary>
		/// Represents a common ancestor of all filter update functions
		/// </summary>
		/// <param name="up"></param>
		/// <returns></returns>
		public delegate bool FilterUpdate( Rendavan.Beans.Update up ); 
		/// <summary>
		/// Filters run in list order for each update. Every entry is cast to FilterUpdate, so
		/// adding any other type makes FilterUpdates throw InvalidCastException.
		/// </summary>
		public ArrayList FilterUpdateFuncs;

		/// <summary>
		/// Stays null unless a -repository switch is parsed. Any non-null value is pushed into
		/// EnvironmentManager as the only local repository.
		/// </summary>
		private string repositoryLocation = null;
		
		/// <summary>
		/// This notification icon will be showen in the System Tray
		/// </summary>
		private Tvt.Notification.NotificationIcon notifyIcon = null;

		/// <summary>
		/// Rebuilt by InitializeComponents or InitializeComponents2 each time a balloon is
		/// prepared.
		/// </summary>
		private ContextMenu		contextMenu = null;
		private MenuItem		menuItemExit = null;
		private MenuItem		menuItemLaunch = null;

		public CommandLineParameters()
		{
			FilterUpdateFuncs =  new ArrayList();
            // The severity filter always comes first, so filters added later with SetFilterMethods
            // see only updates it accepted.
            FilterUpdateFuncs.Add( new FilterUpdate(FilterUpdatebySeverity)  ); 
		}
		/// <summary>
		/// Search for all the updates for the current system
		/// using the SU SDK API
		/// </summary>
		private void SearchForUpdates()
		{
			rendavanLogger.Info("Searching for Updates: " + searchMode);
			rendavanLogger.Info("Notify method: " + notifyMethod);
			// The SDK singleton is first obtained here, which is why code that runs before this
			// point must tolerate a null sdk.
			sdk = SuSdk.Instance;
			SystemProperties sp = sdk.GetSystemProperties();
			rendavanLogger.Info( "The System Properties are:\n" + sp.Mtm + "\n" + sp.Os + "\n" + sp.OsLanguage );
			// The result replaces any earlier contents of the static updates array.
			updates = sdk.GetApplicableUpdates(null, null);
		}

		private bool isNull(object val ) //True is the value passed is null
		{
			if(val == null) 
				return true;
			else 
				return false;
		}

		/// <summary>
		/// The following method will be called execting the filter who serches 
		/// about criticals and recommendeds returns the same as the one
		/// showen in the SU GUI.
		/// </summary>
		/// <param name="u"></param>
		/// <returns></returns>
		private bool FilterUpdatebySeverity(Rendavan.Beans.Update  u )
		{
			// Holds the package reboot type as text in every case of the switch below, or default
			// when the package has no Reboot object.
			string reboottype ="";
			try
			{
				bool breebotFound = false; 
				// Eligibility for DOWNLOAD and INSTALL below reduces to repositoryPromote or no
				// license being available. LOCAL and PRELOAD updates pass regardless of license
				// when IgnoreLocalLicense is YES in any case; otherwise only updates with
				// LicenseAvailable false pass. Example: a LOCAL update with LicenseAvailable true
				// fails when IgnoreLocalLicense is NO.
				bool repositoryPromote = (( u.RepositoryType.ToString() == "LOCAL" ) ||
					(u.RepositoryType.ToString() == "PRELOAD"))
					&& EnvironmentManager.Instance.IgnoreLocalLicense.ToUpper( new CultureInfo("en-US",false)).Equals("YES");
				// A searchMode other than C, R or A matches no case and reaches return false,
				// which rejects the update.
				switch(searchMode)
				{
					case "C":
						if( isNull(u.Package.Reboot)) 
							reboottype = "default";						
						else 
							reboottype = u.Package.Reboot.Type.ToString();
	
						// In the C search, LIST accepts Critical and Extra severities without
						// checking eligibility or reboot type.
						if(notifyMethod == LIST && ((u.Package.Severity.Type.ToString().ToUpper() == SEVERITY1.ToUpper() ) ||
							(u.Package.Severity.Type.ToString().ToUpper() == SEVERITY9.ToUpper() ) ))
							return true;

						else if(notifyMethod == DOWNLOAD && 
							( (repositoryPromote) ||
							(!repositoryPromote && u.LicenseAvailable == false) ) &&
							(u.Package.Severity.Type.ToString().ToUpper() == SEVERITY1.ToUpper() ))
							return true;

						else if(notifyMethod == INSTALL && 
							( (repositoryPromote) ||
							(!repositoryPromote && u.LicenseAvailable == false) ) &&
							(u.Package.Severity.Type.ToString().ToUpper() == SEVERITY1.ToUpper() ) && 
							(
							reboottype.ToUpper() == "Default".ToUpper() || 
							( includerebootpackages && arrRebootType.Contains(reboottype) ) 
							))
						{ 
							// INSTALL accepts a default reboot type, or one listed in
							// arrRebootType when -includerebootpackages was given. Example: with
							// value 3, a RebootRequired package passes and sets rebootrequired,
							// while a RebootForced package fails.
							if("rebootrequired" == reboottype.Trim().ToLower()) 
								rebootrequired = true; 	
								// This line is indented under the if but is not governed by it, so
								// every update that reaches this block is accepted whether or not
								// it set rebootrequired.
								return true; 
						} 				
						// An update that fails every branch breaks out here and is rejected by the
						// final return false.
						break;

					case "R":
						if( isNull(u.Package.Reboot)) 
							reboottype = "default"; 						
						else 
							reboottype = u.Package.Reboot.Type.ToString();

						breebotFound = showSchedulerLic && (u.Package.Severity.Type.ToString().ToUpper() == SEVERITY3.ToUpper() );

						// In the R search, each action accepts Optional and Extra severities.
						// DOWNLOAD and INSTALL also require eligibility, and INSTALL also applies
						// the reboot-type rule.
						if(notifyMethod == LIST && ((u.Package.Severity.Type.ToString().ToUpper() == SEVERITY3.ToUpper() ) ||
							(u.Package.Severity.Type.ToString().ToUpper() == SEVERITY9.ToUpper()) ))
							return true;

						else if(notifyMethod == DOWNLOAD && ((repositoryPromote)||(!repositoryPromote && u.LicenseAvailable == false) ) &&
							((u.Package.Severity.Type.ToString().ToUpper() == SEVERITY3.ToUpper() ) ||
							(u.Package.Severity.Type.ToString().ToUpper() == SEVERITY9.ToUpper()) ))
							return true;

						else if(notifyMethod == INSTALL && 
							(repositoryPromote || (!repositoryPromote && (u.LicenseAvailable == false) ) ) &&
							((u.Package.Severity.Type.ToString().ToUpper() == SEVERITY3.ToUpper()) ||
							(u.Package.Severity.Type.ToString().ToUpper() == SEVERITY9.ToUpper()) ) && 
							(reboottype.ToUpper() == "Default".ToUpper() || 
							(includerebootpackages && arrRebootType.Contains(reboottype))) )
						{ 
							// Any letter case of rebootrequired counts here, whereas
							// arrRebootType.Contains above needs the exact text RebootRequired.
							if("rebootrequired" == reboottype.Trim().ToLower())
							{
								rendavanLogger.Info("Current reboot type" + reboottype); 
								rebootrequired = true; 	
							}
							
							return true; 
						} 
						break;

					case "A":		
						if( isNull(u.Package.Reboot)) 
							reboottype = "default"; 						
						else 
							reboottype = u.Package.Reboot.Type.ToString();

						breebotFound = showSchedulerLic; 
						
						// In the A search, LIST accepts every severity and ignores eligibility,
						// except Optional updates from the SUPPORTCENTER repository.
						if(notifyMethod == LIST )
						{
							if(( u.RepositoryType.ToString().Trim().ToUpper() == "SUPPORTCENTER".ToUpper() ) && 
								(u.Package.Severity.Type.ToString().ToUpper() == SEVERITY3.ToUpper() ))
								return false;
							else
								return true;
						}
						else if(notifyMethod == DOWNLOAD && 
							(repositoryPromote || (!repositoryPromote && u.LicenseAvailable == false) ) && 
							(u.Package.Severity.Type.ToString().ToUpper() != SEVERITY9.ToUpper()))
						{
							// DOWNLOAD applies the same SUPPORTCENTER Optional exclusion after the
							// eligibility and non-Extra checks.
							if( (u.RepositoryType.ToString().Trim().ToUpper() == "SUPPORTCENTER".ToUpper()) &&
								(u.Package.Severity.Type.ToString().ToUpper() == SEVERITY3.ToUpper() ))
								return false;
							else
								return true;								
						}
						else if(notifyMethod == INSTALL && 
							(repositoryPromote || (!repositoryPromote && u.LicenseAvailable == false) ) && 
							(( reboottype.ToUpper() == "Default".ToUpper() || ( includerebootpackages && arrRebootType.Contains(reboottype) )) &&
							(u.Package.Severity.Type.ToString().ToUpper() != SEVERITY9.ToUpper() )) )
						{ 
							// The exclusion is tested before rebootrequired is set, so a rejected
							// SUPPORTCENTER Optional update never flags a reboot.
							if(u.RepositoryType.ToString().Trim().ToUpper() == "SUPPORTCENTER".ToUpper()  
								&& u.Package.Severity.Type.ToString().ToUpper() == SEVERITY3.ToUpper() )
								return false;
						
							if("rebootrequired" == reboottype.Trim().ToLower()) 
							{
								rendavanLogger.Info("Current reboot type" + reboottype); 
								rebootrequired = true; 	
							}
							
							return true; 
						} 
						break;
				}
				return false;
			}
			catch(Exception e)
			{
				// Errors are logged and rethrown, so one bad update aborts FilterUpdates and
				// reaches the general handler in StartCommanLineParameters.
				rendavanLogger.Severe("Error on filtering updates process",e);
				throw e;
			}
		}
		/// <summary>
		/// This method filter all the updates for one method, will 
		/// call to all the filter methods in the FilterUpdateFuncs
		/// an Array of methods pointers.
		/// </summary>
		private  void FilterUpdates()
		{
			// Collects the updates accepted by every filter.
			IList filteredUpdates = new ArrayList();
			try
			{
				foreach(Rendavan.Beans.Update  u in updates)
				{
					bool passFilter = true;
					// Filtering stops at the first filter that returns false, so later filters and
					// their side effects are skipped for that update.
					for(int i = 0; i < FilterUpdateFuncs.Count; i ++)
					{
						passFilter &= ((FilterUpdate) FilterUpdateFuncs[i])(u);
						if(!passFilter) 
							break;
					}
					
					if(passFilter)
						filteredUpdates.Add(u);
				}
				// The accepted list is converted to an array and passed through
				// OrderOfInstallProcessor. The processor's result, not the filtered list itself,
				// becomes the new updates array.
				updates = new OrderOfInstallProcessor().ProcessUpdates(ArrayListToUpdate((ArrayList) filteredUpdates));
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("Error on filtering updates process",e);
				throw e;
			}

		}
		private Rendavan.Beans.Update[] ArrayListToUpdate(ArrayList alist)
		{
			// A null list yields an empty array rather than null.
			if(alist == null )
				return (Update[] ) new ArrayList().ToArray(typeof(Rendavan.Beans.Update));
			else
				return (Update[] ) alist.ToArray(typeof(Rendavan.Beans.Update));
		}
		/// <summary>
		/// Download the updates
		/// </summary>
		private void DownloadUpdates()
		{
			try
			{
				// The notice appears only when there is something to download,
				// DisplayLicenseNotice is YES in any case, and -scheduler was not given.
				if(updates.Length > 0 
					&& EnvironmentManager.Instance.DisplayLicenseNotice.ToUpper(new CultureInfo("en-US",false)).Equals("YES")
					&& !showSchedulerLic)
				{
					rendavanLogger.Info("Display pick list license notice? " + 
						EnvironmentManager.Instance.DisplayLicenseNotice);
					// Declining shuts down the SDK and ends the process with exit code 0 before
					// any download starts.
					if(!ShowLicense(true))
					{
						if(sdk != null)
							sdk.ShutDownApplication(); 
						System.Environment.Exit(0);
					} 
				}
				// The list goes in the second argument slot. DownloadAndInstallUpdates passes it
				// in the first slot, and that is the only difference between the two methods.
				updates = sdk.InstallUpdates(null, updates, null);
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("Error on download updates process",e);
				throw e;
			}
		}
		/// <summary>
		/// Download and install the list of updates
		/// </summary>
		private void DownloadAndInstallUpdates()
		{
			try
			{
				if(updates.Length > 0 
					&& EnvironmentManager.Instance.DisplayLicenseNotice.ToUpper( new CultureInfo("en-US",false)).Equals("YES")
					&& !showSchedulerLic )
				{
					rendavanLogger.Info("Display pick list license notice? " + 
						EnvironmentManager.Instance.DisplayLicenseNotice);
					if(!ShowLicense(true))
					{
						if(sdk != null)
							sdk.ShutDownApplication(); 
						System.Environment.Exit(0);
					} 
				}
				updates = sdk.InstallUpdates(updates, null, null);
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("Error on download updates process",e);
				throw e;
			}
		}
		/// <summary>
		/// Valid the arguments of the program
		/// NOTE: Only using for this mode
		/// </summary>
		/// <param name="args">parameters list</param>
		/// <returns>true if the args are vald</returns>
		private bool ValidateArguments(string[] args)
		{
			rendavanLogger.Info("Validating arguments: "+ args); 
			int i =0; 
			// A null array or fewer than four arguments is invalid, and StartCommanLineParameters
			// then returns without searching.
			if(args == null || args.Length < 4)
				return false;
			// Rejects the command when either keyword is wrong.
			if(!args[0].Trim().ToUpper().Equals(SEARCH.ToUpper()) || 
				!args[2].Trim().ToUpper().Equals(ACTION.ToUpper()))
				return false;
			// check the type
			if(args[1].Trim().ToUpper().Equals(CRITICAL.ToUpper()) ||
				args[1].Trim().ToUpper().Equals(RECOMMENDED.ToUpper()) || 
				args[1].Trim().ToUpper().Equals(ALL.ToUpper()))
				searchMode = args[1].Trim();
			else
				return false;
			// check the notification type
			if(args[3].Trim().ToUpper().Equals(LIST.ToUpper()) ||
				args[3].Trim().ToUpper().Equals(DOWNLOAD.ToUpper()) ||
				args[3].Trim().ToUpper().Equals(INSTALL.ToUpper()))
				notifyMethod = args[3].Trim();
			else
				return false;
			//check now the reboot parameters if needed
			if(notifyMethod.ToUpper().Equals(INSTALL.ToUpper()))
			{
				// These fields are reset before scanning, so repeated calls on the same instance
				// start from defaults.
				i = 0; 
				noicon = false; 
				noreboot = false; 
				includerebootpackages = false; 
				arrRebootType.Clear();  
				
				//start with number 3,ignore the /cm -search <c, R, A>  -action <list,download,install>
				for( i = 3; i < args.Length; i ++)  
				{
					// -noicon is recognised anywhere from index 3 on, but only when the action is
					// INSTALL.
					if(args[i].Trim().ToUpper().Equals(NOICON.ToUpper()))
						noicon = true;

					// The switch needs a following value and is ignored without one. The value is
					// scanned for the characters 1, 3 and 4 anywhere in it, so 31 or 4-1 both
					// qualify.
					if(INCLUDEREBOOTPACKAGES.ToUpper().Equals(args[i].Trim().ToUpper())  &&  i+1 < args.Length)
					{
						//if reboot type is forced, required or shutdown
						if( args[i+1].IndexOf("1") >= 0 ||
							args[i+1].IndexOf("3") >= 0 ||
							args[i+1].IndexOf("4") >= 0 )   
						{ 
							includerebootpackages = true; 
							// Example: value 14 gives an arrRebootType of RebootForced and
							// Shutdown.
							rebootType = args[i+1]; 
							// 1 = FORCED, 3 = REQUIRED, 4 = SHUTDOWN 
							if(rebootType.IndexOf("1") >= 0) 
								arrRebootType.Add("RebootForced"); 
							if(rebootType.IndexOf("3") >= 0) 
								arrRebootType.Add("RebootRequired"); 
							if(rebootType.IndexOf("4") >= 0) 
								arrRebootType.Add("Shutdown"); 

							// When exactly one argument follows the value, it must be -noreboot or
							// the command is rejected. Example: -search A -action INSTALL
							// -includerebootpackages 3 -noreboot has 7 arguments; i is 4, i+2 is
							// 6, which is the last index, so noreboot is set.
							if( (i+2) == (args.Length -1 ) )  
							{ 
								if(NOREBOOT.ToUpper().Equals(args[i+2].Trim().ToUpper()))
									noreboot =  true;
								else
									return false; //invalid command
							} 
						}
						else
						{
							// A value that contains none of 1, 3 or 4 rejects the whole command.
							return false; //invalid command
						}
					} 
				}
			}
			// check for optional parameters scheduler license and repository location
			if(args.Length >= 5)
			{
				// Optional switches are read from fixed positions: -scheduler or -repository at
				// index 4, and -repository again at index 5.
				if(SCHEDULER.ToUpper().Equals(args[4].Trim().ToUpper()))
					showSchedulerLic = true;
				
				// The path is args[5]. C# concatenation treats the null start as empty, so the
				// result is that argument followed by one space.
				if(REPOSITORY.ToUpper().Equals(args[4].Trim().ToUpper()))
					repositoryLocation = repositoryLocation + args[5] + " ";

				// After -scheduler -repository, the path is every following argument up to the
				// first -noreboot, -noicon or -includerebootpackages, joined with single spaces.
				// Example: -scheduler -repository A B -noicon gives A B.
				if(args.Length > 5 && REPOSITORY.ToUpper().Equals(args[5].Trim().ToUpper()))
					for(i=6; i<args.Length; i++)
						if(NOREBOOT.ToUpper().Equals(args[i].Trim().ToUpper()) == false &&
							NOICON.ToUpper().Equals(args[i].Trim().ToUpper()) == false &&
							INCLUDEREBOOTPACKAGES.ToUpper().Equals(args[i].Trim().ToUpper()) == false
							)
							repositoryLocation = repositoryLocation + args[i] + " ";
						else
							break;

				if( repositoryLocation != null )
				{
					// Drops the trailing space left by the joins above.
					repositoryLocation = repositoryLocation.Remove(repositoryLocation.Length -1, 1);
					Rendavan.Environment.EnvironmentManager.Instance.RepositorySwitch = true;
					Rendavan.Environment.EnvironmentManager.Instance.AryStrLocalRepositories= new string[] {repositoryLocation };
				}
			}
			// Upper-casing with a fixed en-US culture keeps these values matching the constants
			// whatever the system culture is.
			notifyMethod = notifyMethod.ToUpper( new CultureInfo("en-US",false));
			searchMode = searchMode.ToUpper( new CultureInfo("en-US",false)); 
			rendavanLogger.Info("The command is: /CM " + SEARCH + searchMode + ACTION + notifyMethod);
	
			return true;
		}
		/// <summary>
		/// This method launch the ballon application
		/// </summary>
		private  void LaunchBallon()
		{
			// LIST, DOWNLOAD and INSTALL each pick their own translated message, since
			// notifyMethod is already upper-case here.
			string message = "";
			string title = ResourceManager.ProductName;
			switch(notifyMethod)
			{
				case LIST:    
					message = NlsResources.Instance.TranslatedStrings["CMD_LINE_LIST"];
					break;

				case DOWNLOAD:
					message = NlsResources.Instance.TranslatedStrings["CMD_LINE_DOWNLOAD"];
					break;

				case INSTALL:
					message = NlsResources.Instance.TranslatedStrings["CMD_LINE_INSTALL"];
					break;
			}
			// The SDK is shut down before the balloon appears, and from then on only the tray
			// handlers act.
			if(sdk != null)
				sdk.ShutDownApplication(); 		
			InitializeComponents();
			// Info balloon with a 10000 millisecond timeout. The icon remains after the balloon
			// closes, with Launch and Exit in its menu.
			notifyIcon.ShowBalloon(title,message, NotificationIcon.NotifyInfoFlags.Info, 10000);  
			// Blocks this thread in a message loop with no main form. The Exit handlers end the
			// whole process with System.Environment.Exit(0).
			Application.Run();				
		}

		/// <summary>
		/// This method will launch the ballon message when no updates where found
		/// </summary>
		private  void LaunchBallonNoResultsFound()
		{
			string message = "";
			string title = ResourceManager.ProductName;
			// This balloon has only an Exit item, and clicking the icon or the balloon also ends
			// the process.
			message = NlsResources.Instance.TranslatedStrings["UP_TO_DATE_EXP_TEXT"];
			if(sdk != null)
				sdk.ShutDownApplication(); 		
			InitializeComponents2();
			notifyIcon.ShowBalloon(title,message, NotificationIcon.NotifyInfoFlags.Info, 10000);  
			Application.Run();				
		}

		/// <summary>
		/// This method will launch the ballon message when the run failed
		/// </summary>
		private  void LaunchBallonError()
		{
			string title = ResourceManager.ProductName;
			// Shown with the Error flag rather than Info.
			string message = NlsResources.Instance.TranslatedStrings["CMD_LINE_ERROR"];
			if(sdk != null)
				sdk.ShutDownApplication();
			// Like the no-results balloon, it has only an Exit item.
			InitializeComponents2();
			notifyIcon.ShowBalloon(title,message, NotificationIcon.NotifyInfoFlags.Error, 10000);
			Application.Run();
		}

		/// <summary>
		/// Init the components for the NotifyIcon with the
		/// launch and exit menus, shown with the ballon message
		/// </summary>
		private  void InitializeComponents()
		{
			contextMenu = new ContextMenu();
			menuItemExit = new MenuItem(); 
			menuItemLaunch = new MenuItem(); 

			// Items are added Exit then Launch, but the Index settings below put Launch first and
			// Exit second in the menu.
			contextMenu.MenuItems.AddRange(new MenuItem[]{menuItemExit,menuItemLaunch});
			
			menuItemExit.Index = 1;	
			menuItemExit.Text = NlsResources.Instance.TranslatedStrings["EXIT_TEXT"];
			menuItemExit.Click+=new EventHandler(menuItemExit_Click);			
			
			menuItemLaunch.Index = 0;	
			menuItemLaunch.Text = NlsResources.Instance.TranslatedStrings["TRAY_ICON_LAUNCH"];
			menuItemLaunch.Click+=new EventHandler(menuItemLaunch_Click);			
			
			notifyIcon = new NotificationIcon();
			notifyIcon.Text = ResourceManager.ProductName;
			notifyIcon.Icon = ResourceManager.Icon;
			notifyIcon.Visible = true; 
			notifyIcon.ContextMenu = contextMenu;
			// A single click, a balloon click and the Launch item all open the updates through
			// ShowUpdates, while a double-click does nothing.
			notifyIcon.Click+= new EventHandler(NotifyIcon_Click);
			notifyIcon.DoubleClick+=new EventHandler(NotifyIcon_DoubleClick);
			notifyIcon.BalloonClick+=new EventHandler(NotifyIcon_BalloonClick);
		}
	
		/// <summary>
		/// Init the components for the NotifyIcon
		/// only exit menu remain which will be shown in the 
		/// ballon message
		/// </summary>
		private void InitializeComponents2()
		{
			contextMenu = new ContextMenu();
			menuItemExit = new MenuItem(); 

			contextMenu.MenuItems.AddRange(new MenuItem[]{menuItemExit});
			
			menuItemExit.Index = 0;	
			menuItemExit.Text = NlsResources.Instance.TranslatedStrings["EXIT_TEXT"];
			menuItemExit.Click+=new EventHandler(menuItemExit_Click);			
						
			notifyIcon = new NotificationIcon();
			notifyIcon.Text = ResourceManager.ProductName;
			notifyIcon.Icon = ResourceManager.Icon;
			notifyIcon.Visible = true; 
			notifyIcon.ContextMenu = contextMenu;
			// Here a single click and a balloon click end the process instead of opening the
			// updates.
			notifyIcon.Click+= new EventHandler(NotifyIcon_Click2);
			notifyIcon.DoubleClick+=new EventHandler(NotifyIcon_DoubleClick2);
			notifyIcon.BalloonClick+=new EventHandler(NotifyIcon_BalloonClick2);

		}

		/// <summary>
		/// This method show all the updates
		/// </summary>
		private void ShowUpdates()
		{
			//remove the ccomponents from the notify icon
			notifyIcon.Dispose(); 

			// Only LIST shows the license notice here, and unlike the download paths it does not
			// consider -scheduler.
			if( notifyMethod == LIST )
			{	
				rendavanLogger.Info("Display pick list license notice? " + 
					EnvironmentManager.Instance.DisplayLicenseNotice);
				if( EnvironmentManager.Instance.DisplayLicenseNotice.ToUpper( new CultureInfo("en-US",false)).Equals("YES") &&
					!ShowLicense(true) )
				{
					/// the license was declined so we shoud shutdown this program 
					System.Environment.Exit(0);
				}
			}
			try
			{
				// GUI errors are logged and rethrown out of the tray event handler that called
				// ShowUpdates.
				StartGUI(); 
			}
			catch( Exception e )
			{
				rendavanLogger.Severe("Error on command line start GUI", e);
				throw e;
			}
		}
		/// <summary>
		/// This method will start the right GUI
		/// </summary>
		private void StartGUI()
		{
			switch(notifyMethod)
			{
				case LIST:
					// LIST passes the filtered updates to the pick list, while DOWNLOAD starts the
					// deferred GUI without them.
					Rendavan.Gui.GUIManager.StartPickListGUI(updates);	
					break;
				case DOWNLOAD:
					Rendavan.Gui.GUIManager.StartDeferredGUI();						
					break;
				case INSTALL:
                    // Set before StartResultsGUI so the results GUI sees the -noreboot choice.
                    GUIManager.noReboot = noreboot;  
					Rendavan.Gui.GUIManager.StartResultsGUI(updates);						
					break;
			}
		}
		private  static System.Windows.Forms.IWin32Window parent = null;
		/// <summary>
		/// A top-most Form created lazily on first use and shared by every instance as the owner of
		/// the license notice.
		/// </summary>
		private static System.Windows.Forms.IWin32Window Parent
		{
			get
			{
				if( parent == null)
				{
					parent = new Form();
					((Form)parent).TopMost = true;
				}
				return parent;
			}
		}
		/// <summary>
		/// This method will show the liecnse dialog if it was not 
		/// accepted the SU GUI will not be showen
		/// </summary>
		/// <returns></returns>
		private bool ShowLicense(bool picklist)
		{		
			// DECLINE returns false. DONOTSHOW stores NO in DisplayLicenseNotice for the pick
			// list, or in DisplayLicenseNoticeSU otherwise, so the checks in this class skip the
			// notice on later runs. ACCEPT and any other choice return true.
			LicenseNotice.Choice lnChoice = LicenseNotice.Choice.ACCEPT;
			lnChoice = LicenseNotice.ShowLicenseNotice(picklist,Parent);
			switch(lnChoice)
			{
				case LicenseNotice.Choice.DECLINE: 
					rendavanLogger.Info("The license was declined");
					return false;
				case LicenseNotice.Choice.DONOTSHOW:
					rendavanLogger.Info("The license was acepted and will not show again");
					if(picklist)
						EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
					else
						EnvironmentManager.Instance.DisplayLicenseNoticeSU = "NO";
					break;				
				case LicenseNotice.Choice.ACCEPT:
					rendavanLogger.Info("The license was acepted");
					break;
			} //Ending swtich(choice)
			return true;
		}
		/// <summary>
		/// Set the filter methods, each method have to be of type FilterUpdate to be added
		/// </summary>
		/// <param name="fuMethod">filter method</param>
		public void SetFilterMethods(FilterUpdate fuMethod )
		{
			// Appended after the severity filter, so it affects only FilterUpdates calls made
			// after this one.
			FilterUpdateFuncs.Add( fuMethod );
		}
		/// <summary>
		/// This method process the arguments and call the right method to
		/// manage the parameters
		/// </summary>
		/// <param name="arguments">the arguments of the console</param>
		public void StartCommanLineParameters( string[] arguments )
		{
			try
			{
				GUIManager.InitializeGUI();
				// Invalid arguments end the run silently. The finally block still runs, but on a
				// new instance nothing has set rebootrequired yet.
				if( !ValidateArguments( arguments ) ) 
					return;
				//Show a new connection settings dialog box depending on whether user/password were entered
				Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog =  false;
				SearchForUpdates();
				// With nothing applicable, the no-results balloon appears unless INSTALL runs with
				// -noicon. Its message loop blocks here until a tray handler ends the process.
				if( updates.Length == 0)
				{
					if(notifyMethod == INSTALL && noicon == true)
					{
						rendavanLogger.Info("Pakages not found before filter, and balloon been suppressed"); 
					}else
					{
						rendavanLogger.Info("Pakages not found before filter, and balloon been displayed"); 
						LaunchBallonNoResultsFound(); 
					}
				}
				// For INSTALL, filtering can set rebootrequired before anything is installed.
				FilterUpdates();
                switch (notifyMethod)
				{
					case LIST:
						break;
					case DOWNLOAD:
						//Download the updates
						DownloadUpdates();
						break;
					case INSTALL:
						DownloadAndInstallUpdates();
						break;
				}
				rendavanLogger.Info("Notify method:" + notifyMethod); 
				// The length after the download or install decides the balloon, so an empty SDK
				// result shows the no-results message.
				if(updates.Length > 0)
				{
					// A silent INSTALL shuts the SDK down here because no balloon method does it.
					if(notifyMethod == INSTALL && noicon == true)
					{
						if(sdk != null)
							sdk.ShutDownApplication(); 
						rendavanLogger.Info("Packages found, and balloon been suppressed"); 
					}
					else
					{
						LaunchBallon();
						rendavanLogger.Info("Pakages found, and balloon been displayed");
					}
				}
				else
				{
					if(notifyMethod == INSTALL && noicon == true)
					{
						rendavanLogger.Info("Packages not found, and balloon been suppressed"); 
					} else
					{
						rendavanLogger.Info("Pakages not found, and balloon been displayed");
						LaunchBallonNoResultsFound();
					}
				}
			}
			catch(Rendavan.Engine.Process.RestartNeededException)
			{
				// The SDK is shut down before the application restarts.
				if(sdk != null)
					sdk.ShutDownApplication(); 	
				SuSdk.RestartApplication();
			}
			catch(Rendavan.Environment.EnvManRebootException)
			{
				// The defaults were imported on a first start: the run starts again with them.
				SuSdk.RestartApplication();
			}
			catch(Rendavan.Sdk.Exceptions.AnotherInstanceRunningException)
			{
				//ignore do not do anything
			}
			catch( Exception e )
			{
				// A failed run does not reboot. Unless -noicon is set, the failure is shown as the
				// error balloon, whose message loop blocks here.
				rebootrequired = false;
				rendavanLogger.Severe("Error on command line parameters", e);
				if(!noicon)
					LaunchBallonError();
			}
			finally
			{
				// Reboots only after a silent INSTALL (-noicon) without -noreboot, and only when
				// some accepted update had reboot type rebootrequired.
				if(noreboot == false && rebootrequired &&
					noicon == true && INSTALL == notifyMethod) 
				{
					RebootSystem();
				}
				else
				{
					rendavanLogger.Info("Installation succeeded, and reboot been suppressed"); 
				}
			}
		}
		/// <summary>
		/// Native export from tools.dll, and RebootSystem ignores its bool result.
		/// </summary>
		[DllImport("tools.dll")]
		private static extern bool RestartSystem();  

		private void RebootSystem()
		{
			RestartSystem();
			//Closing the application.
			Application.Exit();
		}

		private void NotifyIcon_Click(object sender, EventArgs e)
		{
			ShowUpdates();
		}
		private void NotifyIcon_DoubleClick(object sender, EventArgs e)
		{
		}
		private void NotifyIcon_BalloonClick(object sender, EventArgs e)
		{
			ShowUpdates();
		}
		/// <summary>
		/// Ends the whole process immediately with code 0, not just the message loop.
		/// </summary>
		private void menuItemExit_Click(object sender, EventArgs e)
		{
			System.Environment.Exit(0); 	
		}
		private void menuItemLaunch_Click(object sender, EventArgs e)
		{
			ShowUpdates();
		}

		private void NotifyIcon_Click2(object sender, EventArgs e)
		{
			System.Environment.Exit(0); 
		}
		private void NotifyIcon_DoubleClick2(object sender, EventArgs e)
		{
		}
		private void NotifyIcon_BalloonClick2(object sender, EventArgs e)
		{
			System.Environment.Exit(0); 
		}

		private void menuItemExit_Click2(object sender, EventArgs e)
		{
			System.Environment.Exit(0); 	
		}
		
		/// <summary>
		/// Windows Forms dialogs and the tray message loop run on a single-threaded apartment
		/// thread.
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{	
			// Incoming arguments are replaced with a fixed recommended LIST run.
			args = new string[4]; 
			// These four values pass ValidateArguments: r is upper-cased to R and list to LIST,
			// which gives a recommended pick-list run with no INSTALL switches.
			args[0] = CommandLineParameters.SEARCH; 
			args[1] = "r"; 
			args[2] = CommandLineParameters.ACTION; 	
			args[3] = "list"; 

			CommandLineParameters command = new CommandLineParameters();
			command.StartCommanLineParameters(args); 
			// Always return 0.
			return 0;
		}
		
	}
}

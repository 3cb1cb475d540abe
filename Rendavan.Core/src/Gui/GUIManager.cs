/*
 * Starts the update program's GUI in one of five modes: welcome, pick list, deferred updates,
 * results and install progress. Each entry point runs the same sequence. InitializeGUI sets the
 * skin and language resources. The SDK singleton is then fetched, after a scheduler save in the
 * welcome and install flows, and with update data loaded in the pick list and results flows. A
 * GUIModel naming the first screen is then handed with the SDK to a new GUIController. If any
 * setup step throws, a matching message box is shown instead and the application is told to exit.
 * The static noReboot flag is the only state kept between calls.
 */
using System;
using System.Windows.Forms;
using Rendavan.Sdk;
using Rendavan.Beans;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;
using Rendavan.Gui.FlowScreens;
using Rendavan.Sdk.Exceptions;
using Rendavan.Nls;
using Rendavan.Environment;
using Rendavan.Commonscheduler;
using Telrevex.Nls;
using Telrevex.Commonscheduler;

namespace Rendavan.Gui 
{
	/// <summary>
	/// All members are static, so the class is used without an instance.
	/// </summary>
	public class GUIManager 
	{
	    /// <summary>
	    /// Shared across calls; read and cleared only by StartResultsGUI.
	    /// </summary>
	    public static bool noReboot = false;

        /// <summary>
        /// The environment's skin name is matched to a DualSkins member ignoring case. An unknown
        /// or empty name makes Enum.Parse throw ArgumentException, which every caller reports
        /// through its general "could not start" handler. Because the skin is parsed first, such a
        /// failure also means this call never assigns ResourceManager.Nls.
        /// </summary>
        public static void InitializeGUI() 
		{
			Rendavan.Gui.Util.ResourceManager.Skin = (Rendavan.Gui.Util.ResourceManager.DualSkins)Enum.Parse(typeof(Rendavan.Gui.Util.ResourceManager.DualSkins), Rendavan.Environment.EnvironmentManager.Instance.Skin, true);
			Rendavan.Gui.Util.ResourceManager.Nls = NlsResources.Instance;
		}

		/// <summary>
		/// Welcome-screen entry point. The specific exception handlers must stay above the general
		/// Exception handler, since C# rejects a catch for a base type placed before one for a
		/// derived type. Each handler only shows a message, logs and clears launchMainScreen. The
		/// choice between launching and exiting is made once, after the try.
		/// </summary>
		public static void  StartGUI()
		{
			RendavanLogger logger = RendavanLogger.Instance;
			SuSdk sdk = null;
			bool launchMainScreen = true; 
			try 
			{
				InitializeGUI();
				// SaveFirst runs before SuSdk.Instance is fetched. If it throws, sdk stays null,
				// but launchMainScreen is also false, so the null sdk is never passed to
				// GUIController.
				SchedulerManager.Instance.SaveFirst();
				sdk = SuSdk.Instance;
			}
			catch (LanguageNotFoundException lnfExp)
			{
				// The message text is a literal rather than a ResourceManager lookup, so the text
				// itself does not depend on the language resources that failed to load.
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", lnfExp);
				launchMainScreen = false;
			}
			catch (ResourceNotLoadedException rnlExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", rnlExp);
				launchMainScreen = false;
			}
			catch (AnotherInstanceRunningException) 
			{
				logger.Info("Instance Already Running Exception");
				// Unlike the other handlers, this one takes its text and title from
				// ResourceManager, so it relies on the language resources already being set up.
				Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (EnvManRebootException) 
			{	
				logger.Info("Environment Manager will restart the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
                // Restart is requested inside the handler. Since launchMainScreen is false, if
                // RestartApplication returns, the method still goes on to Application.Exit below.
                SuSdk.RestartApplication();
			} 
			catch (EnvManShutDownException) 
			{
				logger.Info("Environment Manager will shutdown the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (Exception e) 
			{
				logger.Severe("Exception not expected was received." + e);
				Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			}

			// True only when every step in the try finished without throwing.
			if (launchMainScreen) 
			{
				// The splash screen is shown only in this welcome flow, before the model and
				// controller are built.
				Splasher.Show();
				GUIModel model = new GUIModel(ScreenNames.WELCOME);
				GUIController control = new GUIController(sdk, model);
				// The welcome and install progress flows pass true to StartGUI; every other entry
				// point passes false.
				control.StartGUI(true);
			} 
			else 
			{				
				// Every failure path ends here after its message box; no model or controller is
				// created.
				Application.Exit();
			}			
		}

		/// <summary>
		/// Pick-list entry point. It uses the same setup as StartGUI but skips the scheduler save
		/// and the splash screen, and the given updates are pushed into the SDK before the screen
		/// opens.
		/// </summary>
		public static void  StartPickListGUI(Update[] updates)
		{
			RendavanLogger logger = RendavanLogger.Instance;
			SuSdk sdk = null;
			bool launchMainScreen = true;
			try 
			{
				InitializeGUI();
				sdk = SuSdk.Instance;
				// Inside the try, so a failure while reloading goes to the handlers and stops the
				// launch like any other setup error.
				sdk.ReloadUpdates(updates);
			}
			catch (LanguageNotFoundException lnfExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", lnfExp);
				launchMainScreen = false;
			}
			catch (ResourceNotLoadedException rnlExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", rnlExp);
				launchMainScreen = false;
			}
			catch (AnotherInstanceRunningException) 
			{
				logger.Info("Instance Already Running Exception");
				Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (EnvManRebootException) 
			{	
				logger.Info("Environment Manager will restart the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
                SuSdk.RestartApplication();
			} 
			catch (EnvManShutDownException) 
			{
				logger.Info("Environment Manager will shutdown the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (Exception e) 
			{
				logger.Severe("Exception not expected was received." + e);
				Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			}

			if (launchMainScreen) 
			{
				GUIModel model = new GUIModel(ScreenNames.PICK_LIST);
				// The same array passed to ReloadUpdates is kept on the model for the pick list
				// screen.
				model.PickListUpdates = updates;
				GUIController control = new GUIController(sdk, model);
				control.StartGUI(false);
			} 
			else 
			{				
				Application.Exit();
			}
		}

		/// <summary>
		/// Deferred-updates entry point: plain setup with no scheduler save, then the model is
		/// filled with the SDK's updates whose status is DEFERRED.
		/// </summary>
		public static void  StartDeferredGUI()
		{
			RendavanLogger logger = RendavanLogger.Instance;
			SuSdk sdk = null;
			bool launchMainScreen = true; 
			try 
			{
				InitializeGUI();
				sdk = SuSdk.Instance;
			}
			catch (LanguageNotFoundException lnfExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", lnfExp);
				launchMainScreen = false;
			}
			catch (ResourceNotLoadedException rnlExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", rnlExp);
				launchMainScreen = false;
			}
			catch (AnotherInstanceRunningException) 
			{
				logger.Info("Instance Already Running Exception");
				Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (EnvManRebootException) 
			{	
				logger.Info("Environment Manager will restart the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
                SuSdk.RestartApplication();
			} 
			catch (EnvManShutDownException) 
			{
				logger.Info("Environment Manager will shutdown the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (Exception e) 
			{
				logger.Severe("Exception not expected was received." + e);
				Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			}

			if (launchMainScreen) 
			{
				GUIModel model = new GUIModel(ScreenNames.DEFERRED);
				// This is evaluated only after setup succeeded, so sdk is non-null here.
				model.DeferredUpdates = sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED);
				GUIController control = new GUIController(sdk, model);
				control.StartGUI(false);
			} 
			else 
			{				
				Application.Exit();
			}			
		}

		/// <summary>
		/// Results entry point. Before opening the RESULTS screen, it re-reads each update's file
		/// to refresh its Package. It then summarises the array into the model's
		/// InstallationSummary.
		/// </summary>
		public static void  StartResultsGUI(Update[] updates)
		{
			RendavanLogger logger = RendavanLogger.Instance;
			SuSdk sdk = null;
			bool launchMainScreen = true; 
			try 
			{
				InitializeGUI();
				sdk = SuSdk.Instance;
				// A null or empty array skips the refresh; the array is still passed to
				// ParseResults below.
				if(updates != null && updates.Length > 0) {
					for (int i = 0; i < updates.Length; i++) {
						try {
							// The path is plain string concatenation with no separator added, so
							// LocalPath "D:\dl\" and FileName "a.xml" give "D:\dl\a.xml". Only the
							// Package of the freshly read update is copied; the array element
							// keeps its other values.
							Update update = new Update(updates[i].LocalPath + updates[i].FileName);
							updates[i].Package = update.Package;
						} catch(Exception xcpt) {
							// This inner catch takes every exception from reading one update. The
							// failure is logged at Info, that element keeps its old Package and
							// the loop moves on, so none of these failures reach the outer
							// handlers.
							logger.Info("Errorloading update: " + updates[i].LocalPath + updates[i].FileName, xcpt);
						}
					}
				}
			}
			catch (LanguageNotFoundException lnfExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", lnfExp);
				launchMainScreen = false;
			}
			catch (ResourceNotLoadedException rnlExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", rnlExp);
				launchMainScreen = false;
			}
			catch (AnotherInstanceRunningException) 
			{
				logger.Info("Instance Already Running Exception");
				Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (EnvManRebootException) 
			{	
				logger.Info("Environment Manager will restart the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
                SuSdk.RestartApplication();
			} 
			catch (EnvManShutDownException) 
			{
				logger.Info("Environment Manager will shutdown the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (Exception e) 
			{
				logger.Severe("Exception not expected was received." + e);
				Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			}

			if (launchMainScreen) 
			{
				GUIModel model = new GUIModel(ScreenNames.RESULTS);
				model.InstallationSummary = Rendavan.Gui.Util.Tools.ParseResults(updates, 0);
                // Consumes the one-shot flag: the summary just built is marked as needing no
                // reboot. The flag is then reset so later results screens use the parsed value.
                if (noReboot)
                {
                    model.InstallationSummary.RebootNeeded = false;                  
                    GUIManager.noReboot = false;
                }
				GUIController control = new GUIController(sdk, model);
				control.StartGUI(false);
			} 
			else 
			{				
				Application.Exit();
			}		
		}

		/// <summary>
		/// Install-progress entry point. It uses the same setup as StartGUI, including the
		/// scheduler save before the SDK is fetched, but has no splash screen. The controller
		/// starts at INSTALL_PROGRESS.
		/// </summary>
		public static void  StartInstallProgressGUI()
		{
			RendavanLogger logger = RendavanLogger.Instance;
			SuSdk sdk = null;
			bool launchMainScreen = true; 
			try 
			{
				InitializeGUI();
				SchedulerManager.Instance.SaveFirst();
				sdk = SuSdk.Instance;
			}
			catch (LanguageNotFoundException lnfExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", lnfExp);
				launchMainScreen = false;
			}
			catch (ResourceNotLoadedException rnlExp)
			{
				Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				logger.Severe("Critical Nls problem detected.", rnlExp);
				launchMainScreen = false;
			}
			catch (AnotherInstanceRunningException) 
			{
				logger.Info("Instance Already Running Exception");
				Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (EnvManRebootException) 
			{	
				logger.Info("Environment Manager will restart the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
                SuSdk.RestartApplication();
			} 
			catch (EnvManShutDownException) 
			{
				logger.Info("Environment Manager will shutdown the application.");
				Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			} 
			catch (Exception e) 
			{
				logger.Severe("Exception not expected was received." + e);
				Messages.ShowStaticMessage("System Update could not start properly.", "System Update", "", Messages.MessageType.ERROR, false);
				launchMainScreen = false;
			}

			if (launchMainScreen) 
			{
				GUIModel model = new GUIModel(ScreenNames.INSTALL_PROGRESS);
				GUIController control = new GUIController(sdk, model);
				control.StartGUI(true);
			} 
			else 
			{				
				Application.Exit();
			}			
		}

	}
}

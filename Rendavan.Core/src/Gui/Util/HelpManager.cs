/*
 * Starts the Windows HTML Help viewer, hh.exe, from the install directory, showing either the
 * general help location or a page picked for a given screen name. The context overload adds a page
 * suffix from GetHelpShortcut to ResourceManager.HelpOnline. Failures to start the viewer are
 * caught and written to the console instead of being thrown.
 */
using System;
using Rendavan.Util.Log;
using Rendavan.Gui.Util;
using Rendavan.Environment;
using System.Diagnostics;

namespace Rendavan.Gui.Util
{
	public class HelpManager
	{
		/// <summary>
		/// The object used for logging
		/// </summary>
		private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// The private constructor stops callers from creating instances, so help is reached only
		/// through the static methods.
		/// </summary>
		private HelpManager()
		{
		}

		public static void ShowHelp()
		{			
			Process prc = null;
			try
			{
			    string argument = ResourceManager.HelpOnline;
				prc = new Process();
				prc.StartInfo.WorkingDirectory = EnvironmentManager.InstallDirectory;
				prc.StartInfo.FileName = "hh.exe";
				prc.StartInfo.Arguments = argument;
				prc.StartInfo.CreateNoWindow=false;
				prc.StartInfo.WindowStyle= ProcessWindowStyle.Normal;
				prc.Start();
				// Dispose frees this Process object's handle only; the help viewer it started
				// keeps running.
				prc.Dispose();
			}
			catch(Exception ex) 
			{
				// Errors such as hh.exe not being found go only to the console, so the user sees
				// no message.
				Console.WriteLine("Exception Occurred :{0},{1}",ex.Message,ex.StackTrace.ToString()); 
			}
		}

		/// <summary>
		/// Shows the context help of the current screen
		/// </summary>
		/// <param name="currentscreen"></param>
		public static void ShowHelp(string currentscreen)
		{
			Process prc = null;
			try
			{
			    // For example, ScreenNames.WELCOME gives HelpOnline followed by "::/Welcome.htm".
			    // A screen with no match gives an empty suffix and opens the same location as
			    // ShowHelp(). A null screen throws inside GetHelpShortcut, and the catch below
			    // handles it.
			    string argument = ResourceManager.HelpOnline + GetHelpShortcut(currentscreen);
                prc = new Process();
				prc.StartInfo.WorkingDirectory = EnvironmentManager.InstallDirectory;
				prc.StartInfo.FileName = "hh.exe";
				prc.StartInfo.Arguments = argument;
				prc.StartInfo.CreateNoWindow=false;
				prc.StartInfo.WindowStyle= ProcessWindowStyle.Normal;
				prc.Start();
				prc.Dispose();
			}
			catch(Exception ex) 
			{
				Console.WriteLine("Exception Occurred :{0},{1}",ex.Message,ex.StackTrace.ToString()); 
			}
		}

		/// <summary>
		/// Returns the shortcut associated with a screen to open the correct contextual help
		/// </summary>
		/// <param name="screen"></param>
		/// <returns></returns>
		private static string GetHelpShortcut(string screen)
		{
			string res = "";			
			
			// string.Equals is ordinal and case-sensitive, so the screen name must match its
			// ScreenNames constant exactly, or the result stays empty.
			if ( screen.Equals(ScreenNames.WELCOME) )
				res = "::/Welcome.htm";
			else if ( screen.Equals(ScreenNames.SEARCH_PROGRESS) )
				res = "::/SearchingForUpdates.htm";
			else if ( screen.Equals(ScreenNames.USER_INFORMATION) )
				res = "::/UserInformation.htm";
			else if ( screen.Equals(ScreenNames.PICK_LIST) )
				res = "::/UpdatesForYourSystem.htm";
			else if ( screen.Equals(ScreenNames.REVIEW_UPDATES) )
				res = "::/ReviewUpdates.htm";
			else if ( screen.Equals(ScreenNames.INSTALL_PROGRESS) )
				res = "::/DownloadingAndInstalling.htm";
			else if ( screen.Equals(ScreenNames.RESULTS) )
				res = "::/YourSystemHasBeenUpdated.htm";
            else if ( screen.Equals(ScreenNames.UP_TO_DATE) )
                res = "::/YourSystemIsUpToDate.htm";
			else if ( screen.Equals(ScreenNames.DEFERRED) )
				res = "::/InstallDeferredUpdates.htm";
			else if ( screen.Equals(ScreenNames.HISTORY) )
				res = "::/InstallationHistory.htm";
			else if ( screen.Equals(ScreenNames.SCHEDULE_UPDATES) )
				res = "::/ScheduleUpdates.htm";
			else if ( screen.Equals(ScreenNames.HIDDEN) )
				res = "::/RestoreDeclinedUpdates.htm";

			return res;
		}
	}
}

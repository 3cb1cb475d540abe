/*
 * Starts the updater as a single instance and routes the first command-line token to the mode it
 * names: GUI, TVT, package, scheduler, command line or continuing an install after a reboot. Main
 * first runs an external cleanup tool, then LaunchUTS, which can hand control to a staged uts.exe
 * and end this process. Only after that does LaunchApplication dispatch the mode. Most modes set
 * SuSdk.StartMode and also store an invoke style and the launch arguments in the registry through
 * RegistryTools.exe. The static paths are all built at type initialisation from the install
 * directory read from the registry.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;

using Microsoft.Win32;

using Telrevex;
using Telrevex.Util;
using Rendavan.Sdk;
using Rendavan.Engine;
using Rendavan.CommandLine;
using Rendavan.Gui;
using Rendavan.Gui.Util;
using Rendavan.Gui.FlowScreens;
using Rendavan.Environment;
using Rendavan.Liveupdate;
using Rendavan.GenericPackageInstaller;

namespace Rendavan
{

	public class Startup
	{
		/// <summary>
		/// Static initialisers run in textual order, so this field must stay first because the
		/// paths below are built from it; if the registry read fails it is "", and the paths lose
		/// their drive prefix.
		/// </summary>
		private static readonly string INSTALL_DIRECTORY = GetInstallDirectory;
		private static readonly string UTS_FILE_DIRECTORY = INSTALL_DIRECTORY + "\\newclient";
		private static readonly string UTS_FILE = UTS_FILE_DIRECTORY + "\\uts.exe";
		private static readonly string UTS_TEMP_DIRECTORY = Directory.GetParent(UTS_FILE).FullName + "\\temp";
		private static readonly string UTS_TEMP_FILE = UTS_TEMP_DIRECTORY + "\\uts.exe";

		private CommandLineParameters cmdLine = null;
		private LiveUpdate tvt = null;
		private SpecifyPackage specifyPackage = null;

		private const string REGISTRY_RENDAVAN_ROOT_ENTRY = @"Software\Evritra\System Update";
		private const string REGISTRY_INSTALL_DIRECTORY_ENTRY = "InstallationDir";

		private const string TVT						= "TVT";
		private const string SCHEDULER					= "SCHEDULER";
		private const string GUI						= "GUI";
		private const string MESSAGE					= "MESSAGE";
		private const string COMMANDLINE				= "CM";
		private const string CONTINUE_INSTALLING		= "CONTINUEINSTALL";
		private const string PACKAGE					= "PACKAGE";		
		private const string FIREWALL_REGISTRY_STANDARD = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile\AuthorizedApplications\List";
		private const string FIREWALL_REGISTRY_DOMANIN	= @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\DomainProfile\AuthorizedApplications\List";
		private const string APPNAME					= @"Rendavan";
		private const string LAST_LAUNCH_ARGS			= @"LastLaunchedArgs";
		private const string REGISTRY_RENDAVAN_RUNTIME		= @"\Preferences\UCSettings\RunTime";
		private const string INVOKE_STYLE				= "InvokeStyle";

		[STAThread]
		public static void Main(string[] args)
		{
			// The order matters: the cleanup tool runs to completion first, and LaunchUTS may
			// terminate the process before any mode starts.
			try
			{
				//If another instance of the application is running, show a message and exit
				if (!Singleton.AmIFirst(APPNAME))
				{       
					ShowSingletonMessage(args);
					return;
				}

				// This call blocks until the tool exits; if the file is missing, nothing runs and
				// startup continues.
				ExecuteCommand(EnvironmentManager.InstallDirectory  + "uacsdk.exe", "-CleanTemp");
				LaunchUTS();
				new Startup().LaunchApplication(args);
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.Message);
				return;
			}
			finally
			{
				Singleton.Dispose();
				Tools.KillSplash(); //Make sure the splash screen is closed
			}
		}

		private static void ExecuteCommand(string path, string arg)
		{
			FileInfo file = new FileInfo(path);
			Console.WriteLine("Does " + path + " file exist?");
			if (file.Exists)
			{
				Console.WriteLine("Running the " + path + " file");
				Console.WriteLine("True");
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo(path, arg);
				startinfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
				process.StartInfo = startinfo;
				try
				{
					process.Start();	
					// WaitForExit with no timeout blocks until the child ends; a failure to start
					// is only logged, and startup carries on.
					while (!process.HasExited)					
                        process.WaitForExit();
                       
					process.Close();
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}

		/// <summary>
		/// Every '/' and '-' is stripped from the first argument, so "/cm" and "-CM" both become a
		/// CM mode; the dialog is skipped for CM and shown for any other mode, including no
		/// arguments.
		/// </summary>
		private static void ShowSingletonMessage(string[] mode)
		{
			string modeString = "";
			if (mode.Length > 0)
			{	
				modeString = mode[0].Replace("/", "");  
				modeString = modeString.Replace("-", "");  
			}

			if (!StringUtilities.Compare(modeString, COMMANDLINE, true))
			{	
				GUIManager.InitializeGUI();
				Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, "", Messages.MessageType.INFORMATION, false);
			}
		}

		/// <summary>
		/// Joins the arguments with spaces, trims them and stores the result as one quoted REG_SZ
		/// value. An empty array stores "".
		/// </summary>
		private void SetLastLaunchArgs(string[] arguments)
		{
			string val = "";
			for (int i = 0; i < arguments.Length; i++)
				val += arguments[i] + " ";

			WindowsServiceInstaller.ExecuteCommand(
				EnvironmentManager.InstallDirectory, 
				@"RegistryTools.exe", "/add /path HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update /key " + LAST_LAUNCH_ARGS + " /value " + QuoteArgument(val.Trim()) + " /type sz");
		}

		/// <summary>
		/// Quotes a string so that it parses back as a single argument. A run of backslashes before
		/// a quote is doubled plus one escape, and trailing backslashes are doubled because the
		/// closing quote follows them: a\"b becomes "a\\\"b", and C:\dir\ becomes "C:\dir\\".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			StringBuilder builder = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in value)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				if (c == '"')
					builder.Append('\\', backslashes * 2 + 1);
				else
					builder.Append('\\', backslashes);
				builder.Append(c);
				backslashes = 0;
			}
			builder.Append('\\', backslashes * 2);
			builder.Append('"');
			return builder.ToString();
		}

		/// <summary>
		/// Writes the same "path:*:Enabled:name" entry into both the standard and domain firewall
		/// application lists; if the first key cannot be opened, the resulting exception skips the
		/// second one as well.
		/// </summary>
		private static void SetFireWallValues()
		{
			try{
				string key = GetInstallDirectory + "rendavan.exe";
				string val = GetInstallDirectory + "rendavan.exe:*:Enabled:ThinkVantage System Update";

				RegistryKey theKey1 = Registry.LocalMachine.OpenSubKey(FIREWALL_REGISTRY_STANDARD, true);
				theKey1.SetValue(key, val);
				theKey1.Close();
			
				RegistryKey theKey2 = Registry.LocalMachine.OpenSubKey(FIREWALL_REGISTRY_DOMANIN, true);
				theKey2.SetValue(key, val);
				theKey2.Close();
			}
			catch (Exception){
				Console.WriteLine("some errors were found in SetFireWallValues");
			}
		}

		/// <summary>
		/// If newclient holds a staged uts.exe, it is moved into newclient\temp, started from
		/// there, and this process exits with code 0. When the start throws or returns false, the
		/// normal launch continues. With no staged file, the whole newclient folder, including the
		/// temp copy from an earlier handoff, is deleted.
		/// </summary>
		private static void LaunchUTS()
		{
			if (File.Exists(UTS_FILE))
			{
				if (!Directory.Exists(UTS_TEMP_DIRECTORY))
				{
					Console.WriteLine("Creating directory: " + UTS_TEMP_DIRECTORY);
					Directory.CreateDirectory(UTS_TEMP_DIRECTORY);
					Console.WriteLine(UTS_TEMP_DIRECTORY + " directory created");
				}
				Console.WriteLine("Moving file " + UTS_FILE + " to " + UTS_TEMP_FILE);
				try
				{
					// A copy left by an earlier run is replaced by the new one.
					File.Delete(UTS_TEMP_FILE);
					// Even if the move fails, the launch below is still attempted with whatever
					// file is at the temp path.
					File.Move(UTS_FILE, UTS_TEMP_FILE);
				}
				catch (Exception e)
				{
					Console.WriteLine("An error ocurred while moving" + UTS_FILE + " to " + UTS_TEMP_FILE);
					Console.WriteLine(e.Message);
					Console.WriteLine(e.StackTrace);
				}
				try
				{
					System.Diagnostics.Process procUTS = new System.Diagnostics.Process();
					procUTS.StartInfo.FileName = UTS_TEMP_FILE;
					if(procUTS.Start())
					{
						Console.WriteLine("UTS file launched: " + UTS_TEMP_FILE);
						System.Environment.Exit(0);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("An error ocurred while launching " + UTS_TEMP_FILE);
					Console.WriteLine(e.Message);
					Console.WriteLine(e.StackTrace);
				}
			}else
			{
				if (Directory.Exists(UTS_FILE_DIRECTORY))
				{
					// Retries every 5 seconds for as long as the directory exists, so startup
					// stays here until the deletion succeeds.
					do{
						try
						{
							Directory.Delete(UTS_FILE_DIRECTORY , true);
							Console.WriteLine(UTS_FILE + " was deleted");
						}
						catch (Exception e)
						{
							Console.WriteLine(e.Message);
							Console.WriteLine(e.StackTrace);
							Thread.Sleep(5000);
						}
					}while(Directory.Exists(UTS_FILE_DIRECTORY));
			
				}
			}
		}

		/// <summary>
		/// A missing key makes OpenSubKey return null, and the failing GetValue is caught, giving
		/// "". A missing or non-string value gives null instead. The key is closed in every case.
		/// </summary>
		private static string GetInstallDirectory
		{
			get
			{
				RegistryKey	theKey = null;
				string		theModuleDirectory;

				try
				{
					theKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_RENDAVAN_ROOT_ENTRY);
					theModuleDirectory = theKey.GetValue(REGISTRY_INSTALL_DIRECTORY_ENTRY) as string;
				}
				catch (Exception e)
				{
					Console.WriteLine("Error while reading the registry." + e.StackTrace);
					theModuleDirectory = "";
				}
				finally
				{
					if (theKey != null)
						theKey.Close();
				}

				return theModuleDirectory;
			}
		}

		/// <summary>
		/// Manual mode is recorded both in SuSdk and in the registry before the GUI takes over.
		/// </summary>
		private void LaunchGUI()
		{
			Console.Error.WriteLine("launchGUI");
			SuSdk.StartMode = "MANUAL";
			SetInvokeStyleInRegistry("MANUAL");
			GUIManager.StartGUI();
		}

		private void LaunchTVT(string[] arguments)
		{
			this.PrintArray("Launching TVT with parameters", arguments);
			SuSdk.StartMode = Startup.TVT;
			SetInvokeStyleInRegistry(Startup.TVT);
			this.tvt = new LiveUpdate();
			this.tvt.StartLiveUpdate(arguments);
		}

		private void LaunchSpecifyPackage(string[] arguments)
		{
			this.PrintArray("Launching PACKAGE with parameters", arguments);
			SuSdk.StartMode = Startup.PACKAGE;
			SetInvokeStyleInRegistry(Startup.PACKAGE);
			this.specifyPackage = new SpecifyPackage ();
			this.specifyPackage.StartSpecifyPackage (arguments);
		}

		/// <summary>
		/// Scheduler mode only logs its arguments; it sets no start mode and starts nothing.
		/// </summary>
		private void LaunchScheduler(string[] arguments) => this.PrintArray("Launching SCHEDULER with parameters", arguments);

		/// <summary>
		/// The mode defaults to MANUAL and is switched to SCHEDULER when any remaining argument
		/// ends with "scheduler", for example "/scheduler".
		/// </summary>
		private void LaunchCommandLine(string[] arguments)
		{
			this.PrintArray("Launching COMMAND LINE with parameters", arguments);
			SuSdk.StartMode = "MANUAL";
			SetInvokeStyleInRegistry("MANUAL");
			foreach (string val in arguments)
			{
				if (val.EndsWith("scheduler"))
				{
					SuSdk.StartMode = Startup.SCHEDULER;
					SetInvokeStyleInRegistry(Startup.SCHEDULER);
					break;
				}
			}
			this.cmdLine = new CommandLineParameters();
			this.cmdLine.StartCommanLineParameters(arguments);
		}

		private void LaunchContinueInstallingAfterReboot(string[] arguments)
		{
			ContinueAfterReboot continueProcess = new ContinueAfterReboot();
			continueProcess.StartAfterReboot(arguments);
		}

		/// <summary>
		/// Logging failures, such as a null array, are written to stderr and swallowed so that
		/// startup continues.
		/// </summary>
		private void PrintArray(string title, string[] arrayPrint)
		{
			try
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder(title);
				builder.Append(" ");
				for (int i = 0; i < arrayPrint.Length; i++)
				{
					builder.Append(arrayPrint[i]);
					builder.Append(" ");
				}

				Console.Error.WriteLine(builder.ToString());
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("This error shoould not halt the application. " + e.Message);
			}
		}

		//Launch the application with the specified invocation style
		private void LaunchApplication(string[] args)
		{
			if (args == null || args.Length == 0)
			{
				//No args launch GUI
				Console.Error.WriteLine("The user did not send arguments");
				SetLastLaunchArgs(args);
				this.LaunchGUI();
			}
			else
			{
				this.PrintArray("User Parameters: ", args);
				// The mode token is matched after every '/' and '-' is removed. TVT, SCHEDULER and
				// CONTINUEINSTALL must match exactly in case, PACKAGE is uppercased first, and CM
				// goes through StringUtilities.Compare, so "/tvt" reaches the invalid-style
				// branch.
				string invocationStyle = args[0];

				invocationStyle = invocationStyle.Replace("/", "");  
				invocationStyle = invocationStyle.Replace("-", "");  

				ArrayList arguments = new ArrayList(args);
				// This removes the first element equal to the normalised token. For {"TVT"} that
				// empties the list. For {"/tvt","x"} it removes nothing, and the Remove of args[0]
				// further down leaves {"x"}.
				arguments.Remove(invocationStyle);
				Console.Error.WriteLine("Launching the application in mode: " + invocationStyle);

				string[] remainingArgs;
				if (arguments.Count == 0)
				{
					Console.Error.WriteLine("Send zero parameters to the application");
					remainingArgs = new string[0];
				}
				else
				{
					Console.Error.WriteLine("Send the following parameters to the application: " + arguments);
					
					arguments.Remove(args[0]);
					remainingArgs = (string[])arguments.ToArray(typeof(string));
				}

				if (Startup.TVT == invocationStyle)
				{
					// The full original array, mode token included, is stored; for unrecognised
					// modes nothing is stored.
					SetLastLaunchArgs(args);
					LaunchTVT(remainingArgs);
				}
				else if (Startup.PACKAGE == invocationStyle.ToUpper())
				{
					SetLastLaunchArgs(args);
					LaunchSpecifyPackage(remainingArgs);
				}
				else if (Startup.SCHEDULER == invocationStyle)
				{
					SetLastLaunchArgs(args);
					LaunchScheduler(remainingArgs);
				}
				else if (StringUtilities.Compare(Startup.COMMANDLINE, invocationStyle, true))
				{
					SetLastLaunchArgs(args);
					LaunchCommandLine(remainingArgs);
				}
				else if (Startup.CONTINUE_INSTALLING == invocationStyle)
				{
					SetLastLaunchArgs(args);
					LaunchContinueInstallingAfterReboot(remainingArgs);
				}
				else
					System.Console.Error.WriteLine("You should not see this message, invalid invocation style " + invocationStyle);
			}
		}
		/// <summary>
		/// The value is written unquoted under the RunTime subkey, which suits the single-word
		/// styles passed here; failures are only logged.
		/// </summary>
		private void SetInvokeStyleInRegistry(string val)
		{
			try
			{
				WindowsServiceInstaller.ExecuteCommand(
					EnvironmentManager.InstallDirectory, @"RegistryTools.exe", "/add /path HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update" + Startup.REGISTRY_RENDAVAN_RUNTIME + " /key " + Startup.INVOKE_STYLE + " /value " + val + " /type sz");
			}
			catch (Exception e)
			{
				System.Console.WriteLine("Error setting invoke style. " + e.Message);
			}
		}
	}		
}

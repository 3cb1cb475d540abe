using System;
using System.IO;

namespace Rendavan.GenericPackageInstaller
{
	
		public class InstallationException : System.ApplicationException
		{
			public InstallationException() : base() {}
			
			public InstallationException(string exception) : base (exception) {}
		}

		/// <summary>
		/// Base class that contains the common behavior of the generic package using 
		/// the diffent ways to install an update.
		/// </summary>
		public abstract class GenericPackageInstaller : IUpdateInstaller
		{
			protected Rendavan.Beans.Update update = null;

			protected Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;

			/// <summary>
			/// Always false; assigning it to a result marks a missing file as a failed install.
			/// </summary>
			protected bool FILE_NOT_FOUND = false;
																
			protected string cmd = "";
			protected string args = "";
			protected bool isAdiminstrator = false;
			protected int progress = 0;
			/// <summary>
			/// Progress moves through fixed steps: 25 after construction, 50 at extraction, 75
			/// before the install command, and 100 when the install ends.
			/// </summary>
			public GenericPackageInstaller(Rendavan.Beans.Update update)
			{
				progress = 25;
				if (update == null)
					throw new NullReferenceException("Null parameter passed to Generic Package Installer Constructor");

				this.update = update;

				logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Update Local Directory: {0}", update.LocalPath));

				isAdiminstrator = this.IsAdministrator();
			}

			/// <summary>
			/// Main function for each GenericPackageInstaller subclass. Try to install a particular update
			/// entry.
			/// </summary>
			/// <returns>True if success, False otherwise</returns>
			public abstract bool InstallUpdate();

			/// <summary>
			/// Checks whether a passed file name exists in the system.
			/// </summary>
			/// <param name="fileName">The name of a file with its whole path</param>
			/// <returns>True, if file still exists. False otherwise</returns>
			public static bool FileExist(string fileName)
			{
				return File.Exists(fileName);
			}

			/// <summary>
			/// A missing or failing extract command is only logged, never rethrown, so the install
			/// step still runs afterwards.
			/// </summary>
			protected void ExtractFiles(string extractCommand)
			{
				progress = 50;
				if (extractCommand == null || extractCommand.Length == 0)
					logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("Extract command {0} do not exist", extractCommand));
				else
				{
					string args = "";
					string cmd = "";
					try
					{
						// Local variables named cmd and args shadow the fields here, so extraction
						// leaves the install command fields untouched.
						GetCmdArgs(extractCommand, ref cmd, ref args);
						if (!FileExist(cmd))
						{
							logger.Logger.Log(Telrevex.Util.Log.Level.WARN, string.Format("File {0} not found",cmd));
							throw new System.IO.FileNotFoundException("File not found");
						}
						Rendavan.Engine.WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args);
						logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("{0} Extract command was executed sucessfully in {1} update", extractCommand, update.Title));
					}
					catch (Exception e1)
					{
						logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, string.Format("An error ocurred extracting {0} command", extractCommand));
					}
				}
			}

			/// <summary>
			/// Parses a command line from installation.xml in order to extract the command itself and its
			/// respective arguments (if any).
			/// </summary>
			/// <param name="cmdLine">The command line to be parsed</param>
			/// <param name="cmd">The extracted command for an update</param>
			/// <param name="args">Any argument to be passed along the command if it is needed</param>
			public static void GetCmdArgs(string cmdLine, ref string cmd, ref string args)
			{
				char[] separator = {' '};
				//First separate all possible parameters from the cmd
				string[] parts = cmdLine.Split(separator);

				//Every time the cmd is not found in the 1st try,
				//a combination of smaller strings is made adding again what was eliminated in the split
				string transBuffer = "";
				foreach(string s in parts)
				{
					transBuffer += s;
					string withExeExt = transBuffer + ".exe";
					string withComExt = transBuffer + ".com";
					if (File.Exists(transBuffer) ||
						File.Exists(withExeExt) ||
						File.Exists(withComExt) ||
						ExistsInEnvironment(transBuffer))
					{
						break;
					}
					// The space removed by Split is put back before trying the next, longer
					// candidate.
					transBuffer += " ";
				}
				// If no prefix matches, the whole line plus a trailing space becomes cmd and args
				// is null.
				cmd  = transBuffer;

				// The remainder keeps its leading space; args is null when nothing follows the
				// command.
				if (transBuffer.Length >= cmdLine.Length)
					args = null; 
				else
					args = cmdLine.Substring(transBuffer.Length);
			}

			protected bool IsAdministrator()
			{
				bool _isAdmin = false;
				try
				{
					// Sets the AppDomain principal policy so that Thread.CurrentPrincipal is a
					// WindowsPrincipal and the cast below succeeds; any failure is treated as not
					// an administrator.
					AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
					System.Security.Principal.WindowsPrincipal p = (System.Security.Principal.WindowsPrincipal) System.Threading.Thread.CurrentPrincipal;
					System.Security.Principal.WindowsIdentity i = (System.Security.Principal.WindowsIdentity) p.Identity;
					_isAdmin = p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
				}
				catch (Exception eisa)
				{
					logger.Logger.Log(Telrevex.Util.Log.Level.WARN,"Error ocurred in IsAdminstrator method, isAdmin is set to false");
				}
				return _isAdmin;
			}

			/// <summary>
			/// Returns the progress status of the installation for the current 
			/// installer. The percent of progress is calculated given the methods
			/// the different generic installers use.
			/// </summary>
			public int Progress
			{
				get { return progress; }
			}

			/// <summary>
			/// Environment variables are captured once per process, so changes made after the class
			/// loads are not searched.
			/// </summary>
			private static System.Collections.ICollection collection =
				System.Environment.GetEnvironmentVariables().Values;

			/// <summary>
			/// Treats every environment variable value as a possible path list, split at ';' and at
			/// the platform's path separator, not only PATH, and returns on the first directory that
			/// holds the command, the command with .exe, or the command with .com.
			/// </summary>
			private static bool ExistsInEnvironment (string command)
			{
				bool found = false;
				
				foreach (string s in collection)
				{

					string expanded = System.Environment.ExpandEnvironmentVariables (s);
	
					string[] paths = expanded.Split (new char[] {';', Path.PathSeparator});
					foreach (string path in paths)
					{
						string f = path + "\\" + command;
						
						try 
						{
							Console.WriteLine ("Searching for: " + f);
							if (File.Exists(f) ||
								File.Exists(f + ".exe") ||
								File.Exists(f + ".com"))
							{
								Console.WriteLine ("Command found at: "+f);
								found = true;
								return found;
							}
						}
						catch (Exception e)
						{
							Console.WriteLine ("An error ocurred while accesing " + f + ". Error->"+e.Message);
						}
			
					}
				}
				return found;
			}

			private static void Main()
			{
				string cmd = "RunDll32";
				Console.WriteLine ("Exists " + cmd + "? -> " + ExistsInEnvironment (cmd));
			}
		}
}	

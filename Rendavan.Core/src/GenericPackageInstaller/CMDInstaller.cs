using System;

namespace Rendavan.GenericPackageInstaller
{
		public class CmdInstaller : GenericPackageInstaller
		{
			/// <summary>
			/// int.MinValue stands for "command never ran", so if an exception stops the command
			/// from executing, the result below is false unless the expected RC is that same value.
			/// </summary>
			int output = int.MinValue;
						
			public CmdInstaller(Rendavan.Beans.Update update) : base(update)  {}

			/// <summary>
			/// Main function for each GenericPackageInstaller subclass. Try to install a particular update
			/// entry.
			/// </summary>
			/// <returns>True if success, False otherwise</returns>
			public override bool InstallUpdate()
			{
				Rendavan.Beans.InstallCommands ic = null;
				bool retValue = false;
				try
				{
					ic = update.GetInstallCommands;
					// A user-context install by a non-administrator is refused before anything is
					// extracted or run.
					if (ic.UserContext && !isAdiminstrator)
					{
						logger.Severe("The installation will be set to failed: you can't install under the 'User Context' if the user belongs to a non-administrator group");
						return false;
					}
					// Preload packages are already unpacked and run from ServerURL, so extraction
					// happens only for downloaded packages.
					if (update.RepositoryType != Rendavan.Beans.RepositoryTypes.PRELOAD)
						ExtractFiles(ic.ExtractCommand);

					progress = 75;
					GetCmdArgs(Rendavan.Gur.PathExpander.getExpandedPath(ic.InstallCommand), ref this.cmd, ref this.args);
					// A missing command only sets retValue; it is still executed, and the return
					// code check below overwrites retValue anyway.
					if (!FileExist(this.cmd))
					{
						retValue = FILE_NOT_FOUND;
					}

					logger.Logger.Log(Telrevex.Util.Log.Level.INFO, String.Format("Update {0} is being install using Windows Service", update.Title));
					if (update.RepositoryType == Rendavan.Beans.RepositoryTypes.PRELOAD)
						output = Rendavan.Engine.WindowsServiceInstaller.ExecuteCommand(update.ServerURL, this.cmd, this.args);
					else
						output = Rendavan.Engine.WindowsServiceInstaller.ExecuteCommand(update.LocalPath, this.cmd, this.args);
				}
				catch (Exception e)
				{
					logger.Logger.Log(Telrevex.Util.Log.Level.WARN, String.Format("An error ocurred trying to install {0} update", update.Title));
				}
				finally
				{
					progress = 100;
				}

				//The global variable output is the returned code value from the command,
				// tge expectedReturnCode is the RC value expected by the engine, that means if they are not equal, the installation is FAIL
				retValue = (ic != null && output == ic.RC) ? true : false;
				logger.Logger.Log(Telrevex.Util.Log.Level.INFO, String.Format("Expected return code: " + (ic == null ? "" : ic.RC.ToString()) + ", Installation return code: " + output + ""));

				return retValue;
			}
		}

}

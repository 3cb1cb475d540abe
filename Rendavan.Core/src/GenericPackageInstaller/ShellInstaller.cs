using System;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Installs an update whose install command is a line for the command interpreter (ComSpec,
	/// else cmd.exe): the whole expanded line runs through the Windows service as "/c line", and
	/// the installation succeeds when the exit code is the expected RC.
	/// </summary>
	public class ShellInstaller : GenericPackageInstaller
	{
		private const string SHELL = "ComSpec";
		private const string DEFAULT_SHELL = "cmd.exe";

		/// <summary>
		/// int.MinValue stands for "command never ran".
		/// </summary>
		int output = int.MinValue;

		public ShellInstaller(Rendavan.Beans.Update update) : base(update) {}

		/// <summary>
		/// Main function for each GenericPackageInstaller subclass. Try to install a particular update
		/// entry.
		/// </summary>
		/// <returns>True if success, False otherwise</returns>
		public override bool InstallUpdate()
		{
			Rendavan.Beans.InstallCommands ic = null;
			try
			{
				ic = update.GetInstallCommands;
				if (ic.UserContext && !isAdiminstrator)
				{
					logger.Severe("The installation will be set to failed: you can't install under the 'User Context' if the user belongs to a non-administrator group");
					return false;
				}
				if (update.RepositoryType != Rendavan.Beans.RepositoryTypes.PRELOAD)
					ExtractFiles(ic.ExtractCommand);

				progress = 75;
				this.cmd = System.Environment.GetEnvironmentVariable(SHELL);
				if (this.cmd == null)
					this.cmd = DEFAULT_SHELL;
				this.args = "/c " + Rendavan.Gur.PathExpander.getExpandedPath(ic.InstallCommand);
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
			logger.Logger.Log(Telrevex.Util.Log.Level.INFO, "Expected return code: " + (ic == null ? "" : ic.RC.ToString()) + ", Installation return code: " + output);
			return ic != null && output == ic.RC;
		}
	}
}

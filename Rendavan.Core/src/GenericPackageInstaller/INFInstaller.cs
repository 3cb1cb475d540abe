using System;
using System.Runtime.InteropServices;
using Rendavan.Util.Log;
using Rendavan.Environment;
using Rendavan.Engine;
using Rendavan.Beans;
using System.IO;

namespace Rendavan.GenericPackageInstaller
{
	public class InfInstaller : GenericPackageInstaller
	{
		private const string PACKAGEPATH = "%PACKAGEPATH%";
		[MarshalAs(UnmanagedType.LPStr)]
		string    infFilePath;
		
		public InfInstaller(Rendavan.Beans.Update update):base(update) 
		{}
		
		/// <summary>
		/// Main function for each GenericPackageInstaller subclass. Try to install a particular update
		/// entry.
		/// </summary>
		/// <returns>True if success, False otherwise</returns>
		public override  bool InstallUpdate()
		{
			char[] hardIDseparator = {','};
			bool retValue = false;
			Rendavan.Beans.InstallCommands ic = null;
			string[] hardID = null;
			INFParser infp = null;
			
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
				// Preload packages run from their repository folder, so the working directory is
				// moved there before any relative INF path is resolved.
				if (update.RepositoryType == Rendavan.Beans.RepositoryTypes.PRELOAD)
					System.Environment.CurrentDirectory = update.ServerURL;
				//If multiple repository configuration are used, the metadata could already be extracted (cabs extracted in right directory)
				//In this case, the pkg location is the one extracted locally
				//If not, the pkg location is the one of the packages (inf) main directory).
				if (GenericPackageInstaller.FileExist(Rendavan.Gur.PathExpander.getExpandedPath(PACKAGEPATH + "\\" + ic.InfFile)))
				{
					infFilePath = Rendavan.Gur.PathExpander.getExpandedPath(PACKAGEPATH + "\\" + ic.InfFile);
					ic.InfFile = Rendavan.Gur.PathExpander.getExpandedPath(PACKAGEPATH + "\\" + ic.InfFile);
				}
				else
					infFilePath = ic.InfFile;
				if (!GenericPackageInstaller.FileExist(ic.InfFile))
				{
					logger.Logger.Log(Telrevex.Util.Log.Level.INFO, string.Format("File {0} do not exist", ic.InfFile));
					retValue = FILE_NOT_FOUND;
				}
				else
				{
					infp = new INFParser(ic.InfFile, ic.Manufacturer, ic.DeviceDescriptors);
					// HardwareID is a comma-separated list; each id is tried in order and the
					// first one that installs stops the loop.
					hardID = infp.HardwareID.Split(hardIDseparator);
					//Try INF installation by each hardware ID in the update
					foreach (string id in hardID)
					{
						logger.Info(String.Format("Installing {0} update with hardware id: {1}", update.Title, id));

						//do not invoke INF class with infFilePath, containing it with "%PACKAGEPATH%"
						logger.Logger.Log(Telrevex.Util.Log.Level.VERBOSE, "Values to use for the INF installation (the windows service is required)-> " + "INF path: " + ic.InfFile + ", HardwareID: " + id);
						// ExecuteInf signals success with any nonzero result, the reverse of a
						// process exit code.
						if (WindowsServiceInstaller.ExecuteInf(EnvironmentManager.InstallDirectory, ic.InfFile, id) != 0)
						{
							retValue = true;
							logger.Logger.Log(Telrevex.Util.Log.Level.INFO, String.Format("{0}update with hardware ID {1} was installed succesfully under windows service", update.Title, id));
							break;
						}
						logger.Logger.Log(Telrevex.Util.Log.Level.WARN, String.Format("{0} update installation failed with hardware id {1}", update.Title, id));
					}
					//if the unit is not suporrted not found driver in the version with that hardware ID
					//Try INF installation by each compatibleID in the update
					if (!retValue)
					{
						foreach (string id in hardID)
						{
							logger.Info(String.Format("Installing {0} update with compatible id: {1}", update.Title, id));
							if (WindowsServiceInstaller.ExecuteInfByCompatibleID(EnvironmentManager.InstallDirectory, ic.InfFile, id) != 0)
							{
								retValue = true;
								logger.Logger.Log(Telrevex.Util.Log.Level.INFO, String.Format("{0}update with compatible hardware ID {1} was installed succesfully under windows service", update.Title, id));
								break;
							}
							logger.Logger.Log(Telrevex.Util.Log.Level.WARN, String.Format("{0} update installation failed with hardware id {1}", update.Title, id));
						}
					}
				}
			}
			catch (Exception e)
			{
				logger.Logger.Log(Telrevex.Util.Log.Level.WARN, String.Format("An error ocurred trying to install {0} update", update.Title));
			}
			finally
			{
				progress =100;
			}
			return retValue;
		}
	}
}

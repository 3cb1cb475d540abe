/*
 * Installs the session's requested updates in the order returned by OrderOfInstallProcessor and
 * records each outcome in the database. PreProcess orders the list and marks every entry
 * INSTALL_PENDING. Start installs the entries one by one and then sets the deferred updates to
 * DEFERRED. PostProcess builds the response from the request entries followed by the deferred
 * ones. Cancel and Pause only set flags that the install loop checks before each update. A forced
 * reboot or shutdown package that is not last leaves the later updates for after the reboot and
 * adds a registry Run value that starts the program again.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Rendavan.Beans;
using Rendavan.Engine.DataBaseExceptions;
using Rendavan.GenericPackageInstaller;
using Rendavan.Gur;

using Rendavan.Util.Log;
using Rendavan.Egather;
using Rendavan.Environment;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;
using Rendavan.Coreq;


using Rendavan.Sdk.Event;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for PackageInstallerProcess.
	/// </summary>
	public class PackageInstallerProcess: AbstractProcess
	{
		/// <summary>
		/// Fixed progress steps: PreProcess adds 6, Start adds 2 and InstallNewUpdates adds 2, so
		/// progress stands at 10 before any package is installed.
		/// </summary>
		private int progressBeforeInstalling = 0;
		/// <summary>
		/// Set by Cancel and checked at the top of each install iteration; an install already
		/// running is not interrupted.
		/// </summary>
		private bool CANCELED = false;
		private bool PAUSED = false;
		private ArrayList InstallUpdates = null;
		private ArrayList DeferredUpdates = null;
		/// <summary>
		/// Counts the started updates whose package is not hidden; it feeds the progress fraction
		/// and the event's current-update number.
		/// </summary>
		private int totalInstall = 0;
		private DataBase database = null;
		private String currentUpdateName =null;
		private String groupProcessName = "InstallerGroup";
		private String ProcessName = "PackageInstallerProcess";


		private RendavanLogger logger =	RendavanLogger.Instance;
		
		/// <summary>
		/// Installer of the update now running, read by progress; the install loop's finally block
		/// clears it.
		/// </summary>
		private GenericPackageInstaller.GenericPackageInstaller currentInstaller = null;		
		//Variable to return the updates with its status properly changed.
		Update[] tempUpds = null;
		private static readonly String RUN_ONCE = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run\"; 
		private static readonly String CONTINUE_AFTER_REBOOT = "ContinueAfterReboot"; 
		private static readonly String RENDAVAN = @"Rendavan.exe CONTINUEINSTALL";
		private static readonly String SHOWGUI = " SHOWGUI";    
		private const bool FILE_DO_NOT_EXIST = false;
		public PackageInstallerProcess():base()
		{		
		}

		public override IEvent progress
		{
			get
			{				
				InstallProcessEvent installProcessEvent = new InstallProcessEvent();
				installProcessEvent.CurrentDescriptionInstalling = currentUpdateName;
				installProcessEvent.CurrentUpdateInstalled = totalInstall;
				installProcessEvent.TotalUpdatesToInstall = CountUpdateToShow(InstallUpdates);
				installProcessEvent.ProcessName = ProcessName;
				installProcessEvent.GroupProcessName = groupProcessName;
				// Example with 4 updates, totalInstall at 2, the installer at 50 and a base of 10:
				// 50/4 = 12 and (2-1)*80/4 = 20, which gives 42. totalInstall counts only visible
				// updates, while the divisor counts all of them.
				int progressInstalling = (currentInstaller == null)?0:currentInstaller.Progress;
				if(InstallUpdates!= null && InstallUpdates.Count > 0 )
				{
					int progressBeforeNextInstall = progressInstalling / InstallUpdates.Count;
					int progressInstallPackage = (totalInstall == 0)? 0: (int)((((double)(totalInstall - 1)*80)/InstallUpdates.Count)); 
					installProcessEvent.Progress = progressInstallPackage + progressBeforeNextInstall + progressBeforeInstalling;
				}
				else
					installProcessEvent.Progress = progressBeforeInstalling;
				
				System.Console.WriteLine("+++++++++++++++++++++Progress: " + installProcessEvent.Progress);
				return installProcessEvent;
			}
		}
		
		public override String GroupProcessName
		{
			get{return groupProcessName;}
		}

		public override String processName
		{
			get{return ProcessName;}
		}
		public override void PreProcess()
		{
			// Extrae la lista de paquetes que se van a instalar
			database = DataBase.Instance;
			progressBeforeInstalling +=2;
			if(session.UpdateRequest!=null)
			{
				// tempUpds keeps the request order for the response before the list is reordered
				// for installation.
				InstallUpdates = new ArrayList(session.UpdateRequest);
				tempUpds = InstallUpdates.ToArray(typeof(Update)) as Update[];
				InstallUpdates = new ArrayList(new OrderOfInstallProcessor().ProcessUpdates(InstallUpdates.ToArray(typeof(Update)) as Update[]));
			}
			else
			{
				logger.Logger.Log(Level.INFO, "No updates to install");
			}
			progressBeforeInstalling +=2;
			if(session.DeferredUpdates!=null)
			{
				DeferredUpdates = new ArrayList(session.DeferredUpdates);
			}
			else
			{
				logger.Logger.Log(Level.INFO, "No updates to defer");
			}
               
			ChangePendingStatus(); // Changes the status of the Updates in the list to PENDING
			progressBeforeInstalling +=2;
		}

		public override void PostProcess()
		{
			ArrayList returningUpdates = new ArrayList();
			// Entries whose in-memory Status is still PICK_LIST are reported as INSTALL_FAILED;
			// only the objects change, not the database.
			if(tempUpds!=null)
			{
				if(tempUpds.Length > 0)
				{
					foreach(Update u in tempUpds)
						if(u.Status == UpdateStatus.PICK_LIST)
							u.Status = UpdateStatus.INSTALL_FAILED;
				}                     
				returningUpdates.AddRange(tempUpds);
			}            
			if(DeferredUpdates!=null)                   
				returningUpdates.AddRange(DeferredUpdates);
			// Replaces the response list: request entries come first in request order, then the
			// deferred ones.
			session.UpdateResponse = returningUpdates;
		}

		public override void Start()
		{
			progressBeforeInstalling +=2;
			// Deferred updates get their status only after the install loop, so
			// ChangeDeferredStatus sees any co-requisite that failed during it.
			if(InstallUpdates!=null) InstallNewUpdates();
			if(DeferredUpdates!=null) ChangeDeferredStatus();
		}

		public override void Cancel()
		{
			CANCELED=true;
		}

		/// <summary>
		/// A pause takes effect before the next update is installed.
		/// </summary>
		public override bool Pause(bool bPause)
		{
			PAUSED=bPause;
			return true;
		}

		/// <summary>
		/// Called with the index of a forced-reboot update. For index 1 of 4 entries, entries 2 and
		/// 3 become INSTALL_AFTER_REBOOT in the database.
		/// </summary>
		private void SaveStatus(int current)
		{
			logger.Info("Saving status of the updates for the reboot");
			// The updates after the current one are left for after the reboot.
			for(int i=current + 1; i < InstallUpdates.Count;i++)
			{
				Update u = (Update)InstallUpdates[i];
				database.ChangeStatus(u, UpdateStatus.INSTALL_AFTER_REBOOT);
			}
		}

		/// <summary>
		/// Sets the working directory of the whole process to the install directory, leaves it
		/// there, and runs RegistryTools.exe from that directory.
		/// </summary>
		private void WriteInRegistry()
		{
			System.Environment.CurrentDirectory=EnvironmentManager.InstallDirectory;
			logger.Info("Writing in the registry the key necessary for start ConinueAfterReboot module");

			int ret=0;
			
			if(EnvironmentManager.PackageFromUser)
			{ 
				// The Run value points at Rendavan.exe CONTINUEINSTALL in the install directory;
				// SHOWGUI is added only for packages started by the user.
				ret = WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory,"RegistryTools.exe" ,@"/add /path " + RUN_ONCE + " /key " + CONTINUE_AFTER_REBOOT + " /value " + EnvironmentManager.InstallDirectory + RENDAVAN + SHOWGUI + " /type sz");                              
			}
			else
			{
				ret = WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory,"RegistryTools.exe" ,@"/add /path " + RUN_ONCE + " /key " + CONTINUE_AFTER_REBOOT + " /value " + EnvironmentManager.InstallDirectory + RENDAVAN + " /type sz");                             
			}     
		}

		/// <summary>
		/// Removes the value that WriteInRegistry adds. The install loop calls it on every failure,
		/// whether or not a value was written.
		/// </summary>
		private void CleanRegistry()
		{
			System.Environment.CurrentDirectory=EnvironmentManager.InstallDirectory;
			logger.Info("Cleaning the registry");
			int ret = WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory,"RegistryTools.exe" ,@"/delete /path " + RUN_ONCE + " /key " + CONTINUE_AFTER_REBOOT + " /value " + EnvironmentManager.InstallDirectory + RENDAVAN + " /type sz");
		}

		/// <summary>
		/// Changes the status of the new updates to INSTALL_PENDING
		/// </summary>
		private void ChangePendingStatus()
		{	if(InstallUpdates != null)
			{
				foreach(Update u in InstallUpdates)
					database.ChangeStatus(u, UpdateStatus.INSTALL_PENDING);
			}
		}

		/// <summary>
		/// An update with a failed co-requisite is left untouched. Any other update gets DEFERRED
		/// in the database and in memory, with the current time in ticks as its DeferredDate.
		/// </summary>
		private void ChangeDeferredStatus()
		{
			foreach(Update u in DeferredUpdates)
			{
				if(u != null && u.Detector != null && CoreqInstallFailed(u.Detector.CoreqUpdates, new ArrayList()))
				{
				}
				else
				{
					database.ChangeStatus(u, UpdateStatus.DEFERRED);
					u.DeferredDate = System.DateTime.Now.Ticks;
					u.Status = UpdateStatus.DEFERRED;
				}
			}		
		}

		/// <summary>
		/// Runs the GUR2 dependency evaluation with the working directory set to the update's local
		/// path and with Egather invalidated first. Any exception counts as not applicable, and the
		/// previous directory is restored either way.
		/// </summary>
		private bool CheckDependencies(Update update)
		{
			String curDir = System.Environment.CurrentDirectory;
			try
			{
				System.Environment.CurrentDirectory = update.LocalPath;
				EgatherManager.InvalidateEgather();
				GUR2 GURProcessor = new GUR2();
				
				GURProcessor.SetXmlDescriptor(update);
				GURProcessor.EGatherParser =  EgatherManager.Egather;
                                
				if(GURProcessor.EvaluateDependencies(false))
				{
					logger.Logger.Log(Level.INFO, "Update " + update.Id + " is applicable.");
					return true;
				}
			}
			catch(Exception e)
			{
				logger.Logger.Log(Level.INFO, "Update " + update.Id + " is NOT applicable. Error->" + e.Message);
			}
			finally
			{
				System.Environment.CurrentDirectory = curDir;
			}
			
			return false;
		}

		/// <summary>
		/// Recursive, depth-first: returns true at the first co-requisite found with
		/// INSTALL_FAILED. visited holds the co-requisites whose own co-requisites were walked, so
		/// that a cycle of co-requisites ends. A co-requisite whose Detector is null makes this throw.
		/// </summary>
		private bool CoreqInstallFailed(Update[] up, ArrayList visited)
		{
			bool subCoreqFailed = false;
			if(up!= null)
			{
				foreach(Update u in up)
				{
					if(u.Status == UpdateStatus.INSTALL_FAILED)
						return true;
					if(u.Detector.CoreqUpdates!= null && visited.IndexOf(u) < 0)
					{
						visited.Add(u);
						subCoreqFailed = (CoreqInstallFailed(u.Detector.CoreqUpdates, visited));
						if(subCoreqFailed)
							return true;
					}
				}
			}
			return subCoreqFailed;
		}

		private void InstallNewUpdates()
		{
			totalInstall = 0;
			progressBeforeInstalling +=2;
			for(int i = 0; i < InstallUpdates.Count; i++)
			{
				// Waits while paused, polling every 200 ms; a cancel also ends the wait.
				while(PAUSED && !CANCELED)
					System.Threading.Thread.Sleep(200);
				if(CANCELED)
				{
					logger.Logger.Log(Level.INFO, "Canceling the intallation process ...");
					// The current entry and every later one are marked INSTALL_FAILED, with the
					// current time as their install date.
					for(; i < InstallUpdates.Count; i++)
					{
						Update canceledUpdate = InstallUpdates[i] as Update;
						if(canceledUpdate != null)
						{
							canceledUpdate.InstallDate = System.DateTime.Now.Ticks;
							database.ChangeStatus(canceledUpdate, UpdateStatus.INSTALL_FAILED);
							database.ChangeInstallDate(canceledUpdate);
						}
					}
					EgatherManager.InvalidateEgather();
					break;
				}

				Update update = (Update)InstallUpdates[i];
				// Hidden packages are still installed but are neither counted nor named in
				// progress.
				if(!update.Package.Hide)
				{
					totalInstall++;
					currentUpdateName = update.Title;
				}
				else
					currentUpdateName = "";
				update.InstallDate = System.DateTime.Now.Ticks;

				GenericPackageInstaller.GenericPackageInstaller installer = GenericPackageInstallerFactory.GetInstaller(update);
				currentInstaller = installer;

				// The installer has already been created and published as currentInstaller before
				// this check runs.
				if(!CheckDependencies(update))
				{
					logger.Logger.Log(Level.ERROR, "Update " + update.Id + " is not applicable");
					database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
				}
				else
				{
					// Applies only when more updates follow; a forced reboot package that is last
					// writes no registry value.
					if(update.Package.Reboot != null)
						if(update.Package.Reboot.Type == RebootType.FORCED_REBOOT || update.Package.Reboot.Type == RebootType.FORCED_SHUTDOWN)
							if(i < InstallUpdates.Count - 1)
							{
								logger.Logger.Log(Level.INFO, "********The package has reboot type forced or shutdown********");
								SaveStatus(i);
								WriteInRegistry();
							}

					String curDir = System.Environment.CurrentDirectory;
					try
					{
						// PRELOAD updates install from ServerURL, all others from LocalPath.
						if(update.RepositoryType == RepositoryTypes.PRELOAD)
							System.Environment.CurrentDirectory = update.ServerURL;
						else
							System.Environment.CurrentDirectory = update.LocalPath;

						if(update.Detector.CoreqUpdates != null && CoreqInstallFailed(update.Detector.CoreqUpdates, new ArrayList()))
						{
							CleanRegistry();
							database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
							database.ChangeInstallDate(update);
							logger.Logger.Log(Level.INFO, String.Format("Because coreq update installation failed, Update {0} installation failed", update.Title));
							// continue still runs the finally block, which restores the directory
							// and clears the installer.
							continue;
						}

						if(installer.InstallUpdate())
						{
							database.ChangeStatus(update, UpdateStatus.INSTALL_SUCCESSFUL);
							database.ChangeInstallDate(update);
							logger.Logger.Log(Level.INFO, String.Format("Update {0} was installed successfully", update.Title));
							// After a forced reboot or shutdown package succeeds, the loop stops;
							// the later entries were already set to INSTALL_AFTER_REBOOT.
							if(update.Package.Reboot != null)
								if(update.Package.Reboot.Type == RebootType.FORCED_REBOOT || update.Package.Reboot.Type == RebootType.FORCED_SHUTDOWN)
									break;
						}
						else
						{
							CleanRegistry();
							database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
							database.ChangeInstallDate(update);
							logger.Logger.Log(Level.INFO, String.Format("Update {0} installation failed", update.Title));
						}
					}
					catch(System.IO.FileNotFoundException)
					{
						CleanRegistry();
						database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
						database.ChangeInstallDate(update);
						logger.Logger.Log(Level.ERROR, "File not found");
					}
					catch(Exception e)
					{
						CleanRegistry();
						database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
						database.ChangeInstallDate(update);
						logger.Logger.Log(Level.ERROR, String.Format("Unknown error ocurred while installing {0}", currentUpdateName), e);
					}
					finally
					{
						EgatherManager.InvalidateEgather();
						currentInstaller = null;
						System.Environment.CurrentDirectory = curDir;
					}
				}
			}
		}

		/// <summary>
		/// Counts all the updates that have to be shown in progress. This is, all the updates that are not hide.
		/// </summary>
		private int CountUpdateToShow(ArrayList updateList)
		{
			int i = 0;
			if(updateList!=null)
			{
				foreach(Update u in updateList)
					if(!u.Package.Hide)						
						i++;
			}
			return i;
		}

		/// <summary>
		/// Writes and removes the registry value twice in a row.
		/// </summary>
		public static void Main()
		{
			
			PackageInstallerProcess pk = new PackageInstallerProcess();
			pk.WriteInRegistry();
			pk.CleanRegistry();

			pk.WriteInRegistry();
			pk.CleanRegistry();
		}

	}
}

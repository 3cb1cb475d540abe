/*
 * Locates a local help-center repository, reads its package descriptors and turns them into
 * download updates stored on the session. PreProcess resolves the configured location into
 * shareName, expanding a %XMEDIA% or %ANYDRV% prefix by probing drives through WMI. Start connects
 * to that share, starts a background gathering thread, and queries descriptors filtered by machine
 * type, OS and language. PostProcess maps each descriptor to an Update, so the phases must run in
 * that order because each consumes the field the previous one filled. Cancel only raises a flag,
 * and the IsFinished checkpoints in each phase turn it into a UserCancelException.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.UNC_Authenticator;
using Rendavan.Sdk.Event;
using Rendavan.Egather;

using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Helpcenter.Quest;
using Telrevex.UNC_Authenticator;
using Telrevex.ConnectionSettings;
using Telrevex.Util.Log;
using Telrevex.LocalRepositoryDatabase;
using System.Management;


namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for HelpCenterIndexRepositoryProcess. 
	/// </summary>
	public class HelpCenterIndexRepositoryProcess : AbstractProcess
	{
		#region Constants

		private const string PROCESS_NAME = "HelpCenterIndexRepositoryProcess";
		private const string GROUP_PROCESS_NAME = "HelpCenterGroup";

		private const string DOUBLE_SLASH = @"\\";

		private static EnvironmentManager env = EnvironmentManager.Instance;
		private static RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// PostProcess builds the per-package local folders under this directory, appending the
		/// folder name taken from each descriptor Url.
		/// </summary>
		private static string TEMP_FOLDER = EnvironmentManager.InstallDirectory + @"session\temp\";
		#endregion

		#region Constructors
		
		/// <summary>
		/// Records the repository's position (nIndex of nTotal) and raw location for progress
		/// events; the delegate, when given, is handed on to folder searching in PreProcess.
		/// </summary>
		public HelpCenterIndexRepositoryProcess(int nIndex, int nTotal, string strLocation ,searchingFolderDelegate sfDelegate )
		{ 
			indexRep = nIndex;
			totalReps = nTotal;
			strRepLocation = strLocation;
			sfolderDelegate=sfDelegate;

		} //Local repository index process parameterized constructor  

		public HelpCenterIndexRepositoryProcess():base()
		{

		} //Default constructor

		#endregion

		#region Properties

		/// <summary>
		/// Builds a new event on every read, combining the database manager's progress with the
		/// repository position and the folder being searched, so callers get a snapshot rather than
		/// a live object.
		/// </summary>
		public override IEvent progress 
		{
			get
			{ 
			
				SearchLocalProcessEvent localProcessEvent = new SearchLocalProcessEvent();
				localProcessEvent.Progress=LocalRepositoryDatabaseManager.Progress();
				localProcessEvent.ProcessName = processName;
				localProcessEvent.GroupProcessName = GroupProcessName;
				localProcessEvent.indexRep=indexRep;
				localProcessEvent.totalReps=totalReps;
				localProcessEvent.CurrentLocalRepository=strRepLocation;
				localProcessEvent.CurrentSearchingFolder=RepositoryFolderSearch.CurrentSearchingFolder;

				return localProcessEvent;
			}
		} //progress

		public override string processName
		{
			get{return PROCESS_NAME;}
		} //processName

		public override string GroupProcessName
		{
			get{return GROUP_PROCESS_NAME;}
		} //GroupProcessName

		#endregion

		#region Methods

		public override void PreProcess()
		{
			IsFinished();				

			try
			{
				// The database manager needs its logger before SearchLocalRepository calls
				// GetDescriptors on candidate drives.
				LocalRepositoryDatabaseManager.Logger = logger.Logger;
				shareName=SearchLocalRepository(strRepLocation);
				logger.Logger.Log(LoggingLevel.PROCESS, "'Share name' to use: " + shareName);
				IsFinished();
				
				// The delegate is called once with null before being handed to
				// RepositoryFolderSearch, which reports searched folders through it from then on.
				if(sfolderDelegate!=null)
				{
					sfolderDelegate (null);
					RepositoryFolderSearch.sfolderDelegate = sfolderDelegate;
				}
			} //try shareName
			catch (Exception shareNameException)
			{
				logger.Logger.Log(LoggingLevel.ERROR, "It wasn't possible to get the local repository share name, throwing exception...");
				// Every failure in the try, including a UserCancelException from the checkpoint
				// inside it, leaves here as a LocalRepositoryDatabaseException that keeps the
				// original as its inner exception.
				throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(shareNameException.Message,shareNameException);
			}//catch shareName

			IsFinished();
			
		} // PreProcess

		/// <summary>
		/// Returns the location unchanged unless it starts with %XMEDIA% (removable drives only) or
		/// %ANYDRV% (every listed drive). In those cases it returns the first drive root plus the
		/// remaining path where GetDescriptors finds at least one descriptor, or throws
		/// LocalRepositoryDatabaseException when no drive does.
		/// </summary>
		protected string SearchLocalRepository( string strOriginalLocation )
		{
			string strRepositoryLocation = strOriginalLocation;
			string strXMEDIA = "%XMEDIA%";
			string strANYDRV = "%ANYDRV%";

			// Uppercasing makes the token test ignore case; the unmodified input was already saved
			// as the default result, but an expanded path is built from this uppercased copy.
			strOriginalLocation=strOriginalLocation.ToUpper();

			if(strOriginalLocation.StartsWith(strXMEDIA) || strOriginalLocation.StartsWith(strANYDRV)) //Case sensitive
			{
				string strNewOriginalLocation = strOriginalLocation;
				string strNewRepositoryLocation = null;
				// Both tokens are removed wherever they appear, leaving the drive-relative tail:
				// %XMEDIA%\HELP\REPO becomes \HELP\REPO, later prefixed with a device ID such as
				// E: to give E:\HELP\REPO.
				strNewOriginalLocation = strNewOriginalLocation.Replace(strXMEDIA,"");
				strNewOriginalLocation = strNewOriginalLocation.Replace(strANYDRV,"");

				bool bSearchAllDrives=strOriginalLocation.StartsWith(strANYDRV);
				if(!bSearchAllDrives)
				{
					logger.Logger.Log(LoggingLevel.PROCESS, "The XMEDIA systrem variables is used, the application will start searching the local repository from all removable drives.");
				} //XMEDIA Variable
				else
				{
					logger.Logger.Log(LoggingLevel.PROCESS, "The ANYDRV systrem variables is used, the application will start searching the local repository from all drives.");
				}//ANYDRV Variable

				// Win32_LogicalDisk types 2, 3 and 5 are removable, local fixed and compact disc
				// drives, so network and RAM disks are never probed.
				SelectQuery selectQuery = new SelectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType = 2 OR DriveType=3 OR DriveType=5");

				bool bFindLocalRepository=false;

				ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(selectQuery);
				foreach (ManagementObject objectItem in objectSearcher.Get()) 
				{
					string strDeviceID=objectItem["DeviceID"].ToString().Trim();
					if (strDeviceID.Length==0)
						continue;

					bool bRemovable=false;
					// A fixed disk counts as removable only when one of its partitions belongs to
					// a physical disk on a USB or 1394 interface, found by walking the LogicalDisk
					// to partition to disk drive associations.
					if(objectItem["DriveType"].ToString() == "3") //DriveType=3, local disk, check if this local disk is a USB disk. 
					{
						//Check if it's a USB disk
						ManagementObjectSearcher Partitions = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + objectItem["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition"); 
						foreach (ManagementObject PartitionObject in Partitions.Get()) 
						{ 
							ManagementObjectSearcher Diskdrives = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + PartitionObject["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition"); 
							foreach (ManagementObject DiskdriveObject in Diskdrives.Get()) 
							{ 
								if (DiskdriveObject["InterfaceType"].ToString().ToUpper() == "USB" || DiskdriveObject["InterfaceType"].ToString().ToUpper() == "1394" )
								{
									bRemovable=true;
									break;
								} //Usb or 1394
							} 
							if(bRemovable)
							{
								break;
							} //Usb or 1394
						} //Partition 

					}//DriveType=3
					else //DriveType!=3
					{
						// Removable and compact disc drive types count as removable without
						// further checks.
						bRemovable=true;
					}//DriveType!=3

					// A drive whose probe throws is treated as not holding the repository, and the
					// loop moves on to the next drive.
					try
					{
						// For %XMEDIA% only removable drives are probed; %ANYDRV% probes every
						// drive the query returned.
						if(bSearchAllDrives || bRemovable)
						{
							strNewRepositoryLocation=strDeviceID + strNewOriginalLocation;
							// A non-empty result marks this drive as holding the repository, and
							// the first such drive ends the loop, so WMI enumeration order decides
							// when several drives match.
							Descriptor[] CandidateDescriptors = LocalRepositoryDatabaseManager.GetDescriptors(strNewRepositoryLocation, null, null, null, null,true);
							if(CandidateDescriptors!=null && CandidateDescriptors.Length>0)
							{
								bFindLocalRepository=true;
								break;
							} //CandidateDescriptors
						} //bSearchAllDrives || bRemovable
					}
					catch(Exception)
					{
					}

				} //selectQuery

				if(bFindLocalRepository)
				{
					strRepositoryLocation=strNewRepositoryLocation;
				}
				else
				{
					string strErrMsg=null;

					// The message names removable disks for %XMEDIA% and all local disks
					// otherwise.
					if(strOriginalLocation.StartsWith(strXMEDIA))
					{
						strErrMsg="All removable disks ";
					}
					else
					{
						strErrMsg="All local disks ";
					}

					strErrMsg+="didn't have the valid local repository,  an exception is going to be thrown";
					logger.Logger.Log(LoggingLevel.ERROR, strErrMsg);
					throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(strErrMsg);
				}

			} //Case sensitive

			return strRepositoryLocation;
			
		} // SearchLocalRepository

		/// <summary>
		/// Produces one Update per descriptor, each pointing at its folder inside the share and at
		/// its own temp folder; a missing or empty descriptor array still replaces the session
		/// response with an empty list.
		/// </summary>
		public override void PostProcess()
		{			
			IsFinished();

			ArrayList candidateUpdates = new ArrayList();

			if (descriptors == null || descriptors.Length == 0) 
			{
				session.UpdateResponse = candidateUpdates;
				return;
			}
			else
			{
				for(int i = 0; i < descriptors.Length; i++)
				{

					IsFinished();

					Rendavan.Beans.Update cUpdate = new Rendavan.Beans.Update();

					Descriptor descriptor = descriptors[i];
	
					try
					{
						// With share E:\REPO\ and a descriptor Url of \PKG1\pkg1.xml, the trimmed
						// share E:\REPO plus the Url up to and including its last backslash gives
						// ServerURL E:\REPO\PKG1\.
						string repositoryLocation = shareName.EndsWith(@"\")? shareName.Substring(0, shareName.Length - 1): shareName;

						cUpdate.ServerURL = repositoryLocation + descriptor.Url.Substring(0, descriptor.Url.LastIndexOf(@"\") + 1);
						cUpdate.FileName = descriptor.FileName;

						cUpdate.RepositoryLocation=strRepLocation;

						// The second-to-last Url segment, the folder holding the XML file, names
						// the local temp folder, so \PKG1\pkg1.xml maps to the temp folder plus
						// PKG1\; a Url without a backslash yields index -1 and lands in the catch,
						// skipping that update.
						string[] folder = descriptor.Url.Split(new char[]{'\\'});
			
						int fLength = folder.Length;
			
						//Local folder for each XML file
						cUpdate.LocalPath = TEMP_FOLDER + folder[fLength-2] + @"\";

						logger.Logger.Log(LoggingLevel.INFO, "Update info-> Url:" + cUpdate.ServerURL + ", File name: " + cUpdate.FileName + " ,Local path: " + cUpdate.LocalPath);

						candidateUpdates.Add(cUpdate);
					}
					catch(Exception Ex)
					{
						logger.Logger.Log(LoggingLevel.ERROR, "An error occured while processing the current update-> " + cUpdate.ServerURL + @"\" + cUpdate.FileName , Ex);
						//Do not continue processing this update, continue with the rest of updates
					}
				}

				IsFinished();
			
				session.UpdateResponse = candidateUpdates;
			}//end of else
		} //PostProcess
		
		/// <summary>
		/// Wraps _Start with cancellation checks on entry and exit.
		/// </summary>
		public override void Start()
		{ 
			IsFinished();
			
			_Start();

			IsFinished();
		}

		/// <summary>
		/// Requires shareName from PreProcess; a null or blank value ends in an exception that is
		/// logged and rethrown. The share is disconnected in finally whether or not Connect was
		/// reached, and the gathering thread is started but never joined, so it may still run after
		/// Start returns.
		/// </summary>
		private void _Start()
		{
			try
			{
				if(shareName.Trim() != String.Empty)
				{
					IsFinished();
					
					unc.Connect(shareName);
					
					//Launching Egather		
					System.Threading.ThreadStart gatheringThreadStart = new System.Threading.ThreadStart(LaunchEgather);
					System.Threading.Thread gatheringThread = new System.Threading.Thread(gatheringThreadStart);

					IsFinished();

					gatheringThread.Name="Rendavan.Engine.Process.HelpCenterIndexRepositoryProcess._Start()";
					gatheringThread.Start();
					
					IsFinished();

					LocalRepositoryDatabaseManager.Logger = logger.Logger;
					// Filters by the first four characters of the machine type, so env.MTM must be
					// at least four characters long, plus OS and OS language; the array is what
					// PostProcess turns into updates.
					descriptors = LocalRepositoryDatabaseManager.GetDescriptors(shareName, env.MTM.Substring(0,4), env.QOS, env.QOSLang, "");
					
					IsFinished();
							
					IsFinished();

				}
				else
				{
 					throw new ConnectionFailureException("An empty string was provided for the repository location, it is not possible to connect to such share");
				}
			}
			catch(Exception Ex)
			{
				logger.Logger.Log(LoggingLevel.ERROR, "An enception ocurred while getting the candidate updates list from the local repository");
				throw Ex;
			}
			finally
			{
				unc.Disconnect();
			}
		} // Start method

		/// <summary>
		/// This method launch the egather in a new thread
		/// </summary>
		private void LaunchEgather()
		{
				logger.Logger.Log (LoggingLevel.PROCESS, "Launching Egather");
				EgatherParser eParser = EgatherManager.Egather;
		}// LaunchEgather

		/// <summary>
		/// Cancellation is cooperative: the flag is seen only at the next IsFinished call, so a
		/// running WMI query or descriptor read completes first.
		/// </summary>
		public override void Cancel()
		{
			finished = true;
		} //Cancel

		private void IsFinished()
		{
			if(this.finished)
			{
				throw new UserCancelException("HelpCenter Index Repository Process cancelled.");
			}
		}

		/// <summary>
		/// Runs the three phases in the order they depend on against a fresh session, then waits
		/// for console input.
		/// </summary>
		public static void Main()
		{
			HelpCenterIndexRepositoryProcess process = new HelpCenterIndexRepositoryProcess();
			process.session = new Session();

			process.PreProcess();
			
			process.Start();
			process.PostProcess();

			Console.ReadLine();
		} //main



		#endregion

		#region Members owned by PreProcess()
		/// <summary>
		/// Set by PreProcess and read by Start for connecting and querying and by PostProcess for
		/// building ServerURL.
		/// </summary>
		private string shareName = null;				
		#endregion

		#region Members owned by PostProcess()
		/// <summary>
		/// Filled by Start and consumed by PostProcess; it stays null when Start never ran.
		/// </summary>
		private Descriptor[] descriptors = null;
		#endregion

		#region Members owned by Start()
		private bool finished = false;					
		/// <summary>
		/// Connected to shareName in _Start and disconnected in that method's finally block.
		/// </summary>
		private IUncAuthenticator unc = new RendavanUNCAuthenticator(); 
		#endregion
		
		#region member variables
		/// <summary>
		/// Both stay -1 unless the parameterized constructor set them; they are copied into every
		/// progress event.
		/// </summary>
		private int indexRep = -1;
		private int totalReps = -1;
		private string strRepLocation = null;
		private searchingFolderDelegate sfolderDelegate = null;
		#endregion
	} //HelpCenterIndexRepositoryProcess
} //Rendavan.Engine.Process

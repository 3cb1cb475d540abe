using System;
using System.CodeDom;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Xml.Serialization;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Util.Log;
using Rendavan.Sdk;
using Rendavan.Sdk.Event;
using Rendavan.UNC_Authenticator;
using Telrevex;
using Telrevex.UNC_Authenticator;
using Telrevex.XmlPackageProcessor;
using Telrevex.Util.Log;
using Telrevex.FileDownloader;

namespace Rendavan.Engine.Process 
{
	/// <summary>
	/// This is used to get the update descriptors(pcd).
	/// </summary>
	public class DescriptorLoaderProcess:AbstractProcess
	{
		private const string SCHEMA229 = "PCDSchema2_29.xsd";
		private const string SCHEMA230 = "PCDSchema2_30.xsd";
		private const string SCHEMA230X = "PCDSchema2_30X.xsd";
		private const string HTTPS = "HTTPS://";

		private RendavanLogger					rendavanLogger		= RendavanLogger.Instance;
		
		private bool						cancel			= false;
		private IList						updatesList		= null;

		private IList						updatesResponse = null;

		// Store up to which update the process is 
		private int							updateLoad		= 0;

		private string						groupProcessName= "DownloaderGroup";
		private string						ProcessName		= "DescriptorLoaderProcess";

		private readonly string				SESSION			= EnvironmentManager.InstallDirectory + @"session\";

		private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate = null;

		/// <summary>Constructor.</summary>
		public DescriptorLoaderProcess()
		{
		}
		

/// <summary>Constructor.</summary>
		public DescriptorLoaderProcess(Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate)
		{ 
			sfolderDelegate=sfDelegate; 
		}
			
		/// <summary>Progress of the running processing.</summary>
		/// <value>IEvent</value>
		public override IEvent progress
		{
			get 
			{
				// Passing down the file name while completing the file.
				Rendavan.Sdk.Event.CommonProcessEvent ev = new Rendavan.Sdk.Event.CommonProcessEvent();
				ev.GroupProcessName = GroupProcessName;
				ev.ProcessName = processName;

				if(updatesList!=null && updateLoad!=0)
				{
					// A whole-number percentage of the updates started so far; for example 3 of 8
					// gives 3*100/8 = 37.
					ev.Progress = (updateLoad * 100/updatesList.Count);
				}
				else
				{
					ev.Progress=0;
				}
				return ev;
			}
			
		}
		
		/// <summary>
		/// Gets the Parent GroupProcessName.
		/// Overriden the  GroupProcessName from Abstract Process 
		/// </summary>
		public override string GroupProcessName { get { return groupProcessName; } }

		/// <summary>
		/// Process ID.
		/// Overriden the processName from Abstract Process 
		/// </summary>
		public override string processName { get { return ProcessName; } }

		/// <summary>Pre process method.</summary>
		public override void PreProcess()
		{
			updatesList =session.UpdateRequest;
		}
		
		/// <summary>Post process method.</summary>
		public override void PostProcess()
		{
			session.UpdateResponse = updatesResponse;
		}

		/// <summary>Start method.</summary>
		public override void Start()
		{
			Update update = new Update(); 
			
			// Getting an instance of DataBase
			DataBase db = DataBase.Instance;
			updatesResponse = new ArrayList();

			// Strings
			string testString=string.Empty;

			foreach(Update u in updatesList)
			{
				if(cancel) 
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.INFO,"The user was cancel the operation");
					throw new UserCancelException("The user was cancel the operation");
				}

				// Incremented before the try block, so progress also counts updates that are later
				// skipped.
				updateLoad++;
				try
				{
					update = new Update(u.LocalPath + u.FileName);
					update.LocalPath		= u.LocalPath;
					update.ServerURL		= u.ServerURL;
					update.RepositoryLocation = u.RepositoryLocation;
					
					// THIS FUNCTION WILL RENAME ALL FILES FROM THE UPDATE WITH FILENAME TO LOWERCASE

					if(update.Package.Files != null)
					{
						RenameFiles(update.Package.Files.Installers);
						RenameFiles(update.Package.Files.Licenses);
						RenameFiles(update.Package.Files.Readmes);
						RenameFiles(update.Package.Files.Externals);
					}

					string schemaFile;

					// Versions 200 and 229 share the 2.29 schema and are marked compatible; 230
					// and 230X are not. Any other version skips the update.
					switch(update.Package.PCDDescriptorVersion.ToUpper())
					{
						case "200":
							schemaFile=SCHEMA229;
							update.Package.compatiblePackage = true;
							break;

						case "229":
							schemaFile=SCHEMA229;
							update.Package.compatiblePackage = true;
							break;

						case "230":							
							schemaFile=SCHEMA230;
							update.Package.compatiblePackage = false;							
							break;

						case "230X":							
							schemaFile=SCHEMA230X;
							update.Package.compatiblePackage = false;							
							break;

						default:
							schemaFile="";
							throw new Exception("Error PCDDescriptor Version in the update with local path = "+update.LocalPath+"  and file name = "+update.FileName);
					}

					if (!PackageProcessor.ValidateDescriptor(update.LocalPath+u.FileName,EnvironmentManager.InstallDirectory+schemaFile))
					{
						throw new Exception("Error validating the update with local path = "+update.LocalPath+"  and file name = "+update.FileName);
					}

					// An HTTPS server URL marks the update as coming from the support center.
					// Otherwise it is LOCAL when its severity is Starter or every installer file
					// exists, and PRELOAD when its install command resolves from the server
					// folder.
					if (update.ServerURL.ToUpper().StartsWith(HTTPS))
					{
						update.RepositoryType = RepositoryTypes.SUPPORTCENTER;
					}
					else
					{
						if(sfolderDelegate!=null) sfolderDelegate(update.ServerURL);
						// check if the update's severity is Starter
						if(update.Package.Severity.Type.Equals(Telrevex.XmlPackageProcessor.SeverityType.Starter) )
						{
							update.RepositoryType = RepositoryTypes.LOCAL;
						}
						else
						{
							// Test to see if local
							bool islocal=true;
				
							foreach (FileToDownloadBean f in update.GetInstallerFiles())
							{
								if(!Directory.Exists(Path.GetDirectoryName(f.ServerPath)))
								{
									rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Can not open " + f.ServerPath + ", try to use UNC.");

									IUncAuthenticator uncAuthenticator = new RendavanUNCAuthenticator();
									// Connecting to the share before checking the file lets
									// File.Exists see paths that need UNC credentials.
									uncAuthenticator.Connect(Path.GetDirectoryName(f.ServerPath));
								}

								if(!File.Exists(f.ServerPath))
								{
									islocal=false;
									break;
								}
							}

							if(islocal)
							{
								update.RepositoryType = RepositoryTypes.LOCAL;
							}
							else
							{
								// Check for preloaded up file

								// Test to make sure file paths in install commands exist
								InstallCommands install = update.GetInstallCommands;
								testString = string.Empty;
								if(install !=null)
								{
									if (update.Package.Install.Type == Telrevex.XmlPackageProcessor.InstallType.INF)
										testString = install.InfFile;
									else
										testString = install.InstallCommand;
								}
								// Relative file names in the install command resolve against the
								// server folder; the working directory is restored afterwards.
								string curDir = System.Environment.CurrentDirectory;
								System.Environment.CurrentDirectory = update.ServerURL;
								bool preload = CmdFileExist(testString);
								System.Environment.CurrentDirectory = curDir;
								if(preload)
								{
									update.RepositoryType = RepositoryTypes.PRELOAD;
								}
								else
								{
									throw new Exception("Error validating the update with local path = "+update.LocalPath+"  and file name = "+update.FileName+", the update is not LOCAL or PRELOAD.");
								}
							}
						}
					}
					// The descriptor is copied into session\<Id>\, overwriting any earlier copy,
					// and LocalPath is then pointed at that copy.
					Directory.CreateDirectory(SESSION + update.Id);
					File.Copy(update.LocalPath + update.FileName,SESSION + update.Id + "\\" + update.FileName,true);

					// 121374 - RENDAVAN TIMEOUT WHILE BUILDING APPLICABLE UPDATE LIST
					update.XMLFileSize = u.XMLFileSize;
					
					update.LocalPath = SESSION + update.Id + @"\";

					updatesResponse.Add(update);

					db.Add(update);
				}
				catch(Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG,"Getting the file "+ex.Message);
				}
			}
		}

		private void RenameFiles(Telrevex.XmlPackageProcessor.FileList list)
		{
			if(list != null)
			{
				foreach(FileElement f in list)
				{
					// A case-insensitive comparison of a name with its own lower case always
					// reports a match, so nothing inside this block ever runs.
					if(String.Compare(f.Name, f.Name.ToLower(), true) != 0)
					{
						f.Name = f.Name.ToLower();
						rendavanLogger.Info("Renaming the files: " + list.Type.ToString() + " successfully.");
					}
				}
			}
			else
				rendavanLogger.Info("The list is not exist.");
		}

		/// <summary>
		/// Splits on spaces and commas. The first token counts if it exists as written or with
		/// .exe, .com or .bat added; any later token counts only if it exists exactly as written.
		/// </summary>
		private bool CmdFileExist(string cmdLine)
		{
			char[] delimiters = new char[] {' ',','};
			string[] fileArray = cmdLine.Split(delimiters);

			// Consider this a match in the case that .exe, .com, or .bat is missing in the inf or silent install command
			string s1 = String.Format("{0}.exe",(fileArray[0]));
			string s2 = String.Format("{0}.com",(fileArray[0]));
			string s3 = String.Format("{0}.bat",(fileArray[0]));

			// Check first for just the install command before anything else
			if(File.Exists(fileArray[0]) || File.Exists(s1) || File.Exists(s2) || File.Exists(s3))
				return true;

			// We need to check for any other arguments in case it is not just a single install command
			if(fileArray.Length > 1)
			{
				for(int i=1;i<fileArray.Length; i++)
				{
					if(File.Exists(fileArray[i]))
						return true;
				}
			}

			return false;
		}

		/// <summary>Cancel method.</summary>
		public override void Cancel()
		{
			// Just setting cancel TRUE.
			cancel = true;
		}
 
		/// <summary>
		/// Gets the system properties and the applicable updates.
		/// </summary>
		public static void Main()
		{
			SuSdk sdk = SuSdk.Instance;

			// Get properties about the system.
			sdk.GetSystemProperties();

			// Get updates that are applicable to the system.
			sdk.GetApplicableUpdates(null, null);
		}
	}
}

using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Reflection;
using System.Text;
using System.IO;
using Telrevex.XmlPackageProcessor;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.Util.Log;
using Rendavan.Environment;
using Rendavan.Gur;
using Rendavan.Util;
using Rendavan.Nls;

namespace Rendavan.Beans
{
	/// <summary>Class Update represents updates being processed by UDM. An Update is created from a
	/// Package element in the XML descriptor file.</summary>
	/// 
	/// <example><para><b>VB.NET</b></para>
	/// <code>
	/// For Each upd As Update In UpdateManager.Instance.DetectAllUpdates()
	///		Console.WriteLine(upd.Id)
	///     Console.WriteLine(upd.Title)
	///		Console.WriteLine(upd.Summary)
	/// Next</code> <para><b>C#</b></para><code>
	/// foreach( Update upd in UpdateManager.Instance.DetectAllUpdates() )
	/// {
	///    Console.WriteLine(upd.Id);
	///    Console.WriteLine(upd.Title);
	///    Console.WriteLine(upd.Summary);
	/// }</code> <para><b>JScript</b></para><code>
	/// var updates = UpdateManager.Instance.DetectAllUpdates() 
	/// for (var i=0; i &lt; updates.length ; i++)
	/// {
	///    System.Console.WriteLine(updates(i).Id) 
	///    System.Console.WriteLine(updates(i).Title)
	///    System.Console.WriteLine(updates(i).Summary) 
	/// }</code></example> 
    [Serializable()]
    public class Update : ISerializable
    {
        /// <summary>
        /// Schema file names picked by descriptor version in the path constructor and joined to the
        /// install directory.
        /// </summary>
        private const string SCHEMA229  = "PCDSchema2_29.xsd";
        private const string SCHEMA230  = "PCDSchema2_30.xsd";
        private const string SCHEMA230X = "PCDSchema2_30X.xsd";

        /// <summary>
        /// The fields marked NonSerialized here are not restored by deserialization, so a
        /// deserialized update has no processor or detector and IsSpecified is false.
        /// </summary>
        [NonSerialized()]
        private PackageProcessor	packageProcessor;
        [NonSerialized()]
        private UpdateDetector		detector;
        [NonSerialized()]
        private bool				isSpecified = false;
        
		private long			xMLFileSize = 0;
		private UpdateStatus	status;
		private	PackageElement	packageElement;
		private	long			deferredDate;
		private String			fileName;
		private String			serverURL;
		private String			localPath;
		/// <summary>
		/// Static, so one language is shared by every update, yet GetObjectData still writes it per
		/// instance.
		/// </summary>
		private static String	language;
		private String			title;
		private String			installedVersion;
		private long			installDate;
		private RepositoryTypes	repositoryType = RepositoryTypes.UNKNOWN;
		private string			repositoryLocation = string.Empty;

		/// <summary>Gets or sets whether this update is specified.</summary>
		public bool IsSpecified
		{
			get{ return isSpecified;}
			set{ isSpecified = value;}
		}
               
		/// <summary>Creates a new candidate update.</summary>
		public Update ()
		{
			status = UpdateStatus.CANDIDATE;	
		}

		/// <summary>Creates a new candidate update of the specified type.</summary>
		public Update (RepositoryTypes type)
		{
			status = UpdateStatus.CANDIDATE;
			this.RepositoryType = type;
		}

        /// <summary>
        /// Constructs Updates based upon a descriptor xml file
        /// </summary>
        /// <param name="path">The path and name of the xml descriptor file</param>
        public Update (String path)
        {
            // The descriptor is loaded before the schema is chosen, because the version string
            // that picks the schema comes from the loaded package.
            packageProcessor = new PackageProcessor();
            packageProcessor.File = path;
            packageProcessor.LoadFromFile();
            status = UpdateStatus.CANDIDATE;

            string schema;
            // "200" shares the 2.29 schema; an unknown version leaves the schema as the bare
            // install directory.
            switch( packageProcessor.Package.PCDDescriptorVersion.ToUpper() )
            {
                case "200" :
                case "229" :
                    schema = SCHEMA229;
                    break;
                case "230" :
                    schema = SCHEMA230;
                    break;
                case "230X":
                    schema = SCHEMA230X;
                    break;
                default:
                    schema = "";
                    break;
            }
            packageProcessor.Schema = EnvironmentManager.InstallDirectory + schema;
            
            this.Package = packageProcessor.Package;
            // LocalPath keeps the trailing backslash, e.g. "C:\pkgs\a.xml" gives "C:\pkgs\" and
            // FileName "a.xml". A path with no backslash gives an empty LocalPath and the whole
            // path as FileName.
            LocalPath = path.Substring(0,path.LastIndexOf("\\")+1);
            FileName = path.Substring(path.LastIndexOf("\\")+1);
        }

        public Update (SerializationInfo info, StreamingContext context)
        {
            DeSerialize(info, context, this);
        }

        /// <summary>
        /// Restores fields by matching each field name against a serialized entry; a field with no
        /// entry or a type mismatch is skipped and keeps its default.
        /// </summary>
        public void DeSerialize(SerializationInfo info, StreamingContext context, object obj)
        {
            FieldInfo[] fields = obj.GetType().GetFields( BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public );

			foreach (FieldInfo field in fields)
			{
				try 
				{
					string name = field.Name;
					object value = info.GetValue(name, field.FieldType);
                    field.SetValue(obj,value);                    
				}
				catch (Exception)
				{
				}
			}        
        }

		/// <summary>
		/// Entry names must match field names exactly for DeSerialize to find them. The three
		/// schema constants are written but are skipped on read because they are not instance
		/// fields.
		/// </summary>
		public void GetObjectData ( SerializationInfo info, StreamingContext context )
		{
			info.AddValue("status", this.status);
			info.AddValue("packageElement", this.packageElement);
			info.AddValue("deferredDate", this.deferredDate);
			info.AddValue("fileName", this.fileName);
			info.AddValue("serverURL", this.serverURL);
			info.AddValue("localPath",this.localPath);
			info.AddValue("language",language);
			info.AddValue("title",this.title);
			info.AddValue("installedVersion",this.installedVersion);
			info.AddValue("SCHEMA229",SCHEMA229);
			info.AddValue("SCHEMA230",SCHEMA230);
			info.AddValue("SCHEMA230X",SCHEMA230X);
			info.AddValue("installDate",this.installDate);
			info.AddValue("xMLFileSize",this.xMLFileSize);
		    info.AddValue("repositoryType",this.repositoryType);
		    info.AddValue("repositoryLocation",this.repositoryLocation);
		}

		/// <summary>Gets the XML file needed to fulfill this update.</summary>
		public IList GetXmlDescriptorFile()
		{
            FileToDownloadBean file = new FileToDownloadBean();
            // A backslash is added here even though LocalPath set from a path already ends in one,
            // so that path holds a doubled separator.
            file.LocalPath = LocalPath + "\\" + FileName;
            file.ServerPath = ServerURL + FileName;
            file.Size = XMLFileSize;
            IList list = new ArrayList();
            list.Add(file);
            return list;            
		}

		/// <summary>Loads the update detector on this update.</summary>
		public void LoadUpdateDetector()
		{
			// The detector is created once per update and reused; each call still reloads coreq
			// and dependency state.
			if(detector == null)
				detector = new UpdateDetector(this);
		    Detector.LoadCoreqDependency();
		}

		/// <summary>Loads the corequisites for this update (usually the parent update)</summary>
		public void LoadUpdateCoreqs()
		{
			if(detector == null)
				detector = new UpdateDetector(this);

            Detector.LoadCoreqs();
        }

		/// <summary>Gets the Installer</summary>
		public IList GetInstallerFiles()
		{
            return  GetFiles( Package.Files.Installers );
		}

		public IList GetExternalFiles()
		{
            FileList files = MergeExtrasImagesAndExternal( Package.ExtrasImages, Package.Files.Externals );
            return  GetFiles( files );
		}
		
		/// <summary>
		/// Combines the Extras (ExtrasImage Elements) images and Files (External Elements) for external files locations.
		/// </summary>
		/// <remarks>That ExtrasImage files are required by some updates, but aren't used directly by the Install GUI.
		/// The Install GUI path is simplified by providing a combined path of the ExtrasImage files and the External files.</remarks>
		private FileList MergeExtrasImagesAndExternal( ExtrasImagesElement extras, FileList external )
		{
			// Extras with no externals get an empty external list, so the merge below still runs.
			if( extras != null && external == null)
				external = new FileList(FileListType.EXTERNALS);
			
			if( extras == null && external == null )
				return null;

			if( extras == null && external != null )
				return external;

			// The merged list takes the extras default language; externals come first, then extras
			// images, in that order.
			FileList mergedList = new FileList(FileListType.EXTERNALS);
			ArrayList tempImageList = new ArrayList();
			
			mergedList.Default = extras.Default;
			
			for ( int j = 0; j < external.Count; j++)
				tempImageList.Add( external[j] );

			foreach (FileElement extra in extras.ImageFiles)
				tempImageList.Add( extra );

			for(int i = 0; i < tempImageList.Count; i++)
				mergedList[i] = ((FileElement)tempImageList[i]);
			
			return mergedList;
		}
		
		/// <summary>
		/// Constructs a list of file objects.
		/// </summary>
		/// <remarks>Language specific files are filtered against the OS language and if that fails the
		/// default OS language.</remarks>
		private IList GetFiles(FileList fileType)
        {
            // A missing list gives an empty list rather than null, so callers can always iterate
            // the result.
            if( fileType == null )
                return new ArrayList();
			else if( fileType.Type == FileListType.DEPLOYABLE || fileType.Type == FileListType.EXTERNALS ) 
			{
				IList list = new ArrayList();
				for( int i = 0; i < fileType.Count; i ++)
				{
					// PRELOAD repositories get no deployable or external files, so the list stays
					// empty for them.
					if( RepositoryType != RepositoryTypes.PRELOAD // no installers should be needed when doing preload
						)
						{
							FileToDownloadBean file = new FileToDownloadBean();
							file.LocalPath = this.LocalPath + fileType[i].Name;
							file.ServerPath = ServerURL + fileType[i].Name;
							file.CRC = fileType[i].CRC;
							file.Size = fileType[i].Size;
	                        file.RepositoryLocation	= this.RepositoryLocation;
							list.Add(file);
						}
				}
				return list;
			}
			else if (fileType.Type == FileListType.LICENSE || fileType.Type == FileListType.README)
			{
				IList list = new ArrayList();           
				IList defaultList = new ArrayList();
				for( int i = 0; i < fileType.Count; i ++)
				{
					if (StringUtilities.Compare(NlsResources.Instance.LanguageForReadmeAndLicense, fileType[i].Id.ToString(), true))
					{
						FileToDownloadBean file = new FileToDownloadBean();
						file.LocalPath = this.LocalPath + fileType[i].Name;
						file.ServerPath = ServerURL + fileType[i].Name;
						file.CRC = fileType[i].CRC;
						file.Size = fileType[i].Size;
                        file.RepositoryLocation = this.RepositoryLocation;
						list.Add(file);
					}
					else if (StringUtilities.Compare(fileType[i].Id.ToString(), fileType.Default.ToString(), true))
					{
						FileToDownloadBean file = new FileToDownloadBean();
						file.LocalPath = this.LocalPath + fileType[i].Name;
						file.ServerPath = ServerURL + fileType[i].Name;
						file.CRC = fileType[i].CRC;
						file.Size = fileType[i].Size;
                        file.RepositoryLocation = this.RepositoryLocation;
						defaultList.Add(file);
					}
				}
				if (list.Count > 0)
					return list;
				else
					return defaultList;
			}
			else return new ArrayList();
        }
	
		/// <summary>Gets the Updates Readme file</summary>
       public IList GetReadmeFiles()
        {
            return  GetFiles( Package.Files.Readmes );
			}
   
		/// <summary>Gets the Updates License file</summary>
       public IList GetLicenseFiles()
		{
			return  GetFiles( Package.Files.Licenses );
		}

		/// <summary>Creates a copy of this update</summary>
		public Update CloneUpdate()
		{
			// A shallow copy: the clone shares the PackageElement and the detector with this
			// update.
			return (Update) MemberwiseClone();
		}
		 
		/// <summary>Gets a string representation of this update</summary>
        public override String ToString()
        {
            StringBuilder buffer = new StringBuilder();
            
            // ServerURL is written twice below, so the output has one more line than the fields it
            // shows.
            buffer.Append(FileName + System.Environment.NewLine);
            buffer.Append(Id.ToString() + System.Environment.NewLine); 
            buffer.Append(LicenseAvailable.ToString() + System.Environment.NewLine);
            buffer.Append(LocalPath + System.Environment.NewLine);
            buffer.Append(ServerURL + System.Environment.NewLine);
            buffer.Append(ServerURL + System.Environment.NewLine);
            buffer.Append(Status.ToString() + System.Environment.NewLine);
            buffer.Append(Title + System.Environment.NewLine);

            return buffer.ToString();
        }
        
		/// <summary>Gets the package ID attribute string of this update.</summary>
        public string Id
        {
			get{ return packageElement.Id;}
		}
		
		/// <summary>Gets the update detector object.</summary>
		public UpdateDetector Detector
		{
			get{ return detector;}
		}

		/// <summary>Gets the update status.</summary>
		public UpdateStatus Status
		{
			get{ return status;}
			set{ status = value;}
		}
		
		/// <summary>Gets or sets the package element.</summary>
		public PackageElement Package
		{
			get{ return packageElement;}
			set{ packageElement = value;}
		}
        
		/// <summary>Archive holds updates that are stored on the local machine</summary>
		public String RepositoryLocation
		{
			set {repositoryLocation	= value;}
            get { return repositoryLocation; }
		}

		/// <summary>Gets or sets the deferred date for this update.</summary>
		public long DeferredDate
		{
			set{ deferredDate = value;}
			get{ return deferredDate;}
		}

		/// <summary>Gets or sets the name of the XML descriptor file</summary>
		public String FileName
		{
			set{fileName = value;}
			get{return fileName;}
		}
		
		/// <summary>Gets the URL to download from.</summary>
		public String ServerURL
		{
			set{serverURL = value;}
			get{return serverURL;}
		}
		
		/// <summary>Gets the file location on the local drive.</summary>
		public String LocalPath
		{
			set{localPath = value;}
			get{return localPath;}
		}

		/// <summary>Gets or sets the preferred language used for this update.</summary>
		public static String Language
		{
			set{language = value;}
			get{return language;}
		}
		
		/// <summary>Gets the currently installed version for this update.</summary>
		public string InstalledVersion
		{
			// Each getter call re-probes the system and writes the found versions back into the
			// package's detect elements. The first entry with a non-empty version wins; if none is
			// found, the last cached installedVersion is returned.
			get
			{
				DetectVersionElement detect = Package.DetectVersion;

				switch(Package.DetectVersion.Type)
				{
					case DetectVersionType.FILE: 
						for(int i = 0; i < detect.DetectFileVersion.Length; i++)
						{	  
							StringBuilder version = new StringBuilder();
							bool redirect = detect.DetectFileVersion[i].Redirect;
							string filePath = detect.DetectFileVersion[i].FilePath;

							if(Rendavan.Util.VersionUtilities.GetVersionByFile(redirect,filePath,version))
								detect.DetectFileVersion[i].Version = version.ToString();
                            
							if(detect.DetectFileVersion[i].Version != null && detect.DetectFileVersion[i].Version.Length > 0)
							{
								installedVersion = Package.DetectVersion.DetectFileVersion[i].Version;
								break;
							}
						}	
					break;
					
					case DetectVersionType.INF:
						for(int i = 0; i < detect.DetectInfVersion.Length; i++)
						{	  
							StringBuilder version = new StringBuilder();
							string pnpId = detect.DetectInfVersion[i].PnPID;
							
							if(Rendavan.Util.VersionUtilities.GetVersionByPnPID(pnpId,version))
								detect.DetectInfVersion[i].Version = version.ToString();
							
							if(detect.DetectInfVersion[i].Version != null && detect.DetectInfVersion[i].Version.Length > 0)
							{
								installedVersion = detect.DetectInfVersion[i].Version;
								break;
							}
						}	
						break;
				
					case DetectVersionType.REGISTRY:
						for(int i = 0; i < detect.DetectRegistryVersion.Length; i++)
						{	  
							StringBuilder version = new StringBuilder();
							bool redirect = detect.DetectRegistryVersion[i].Redirect;
							string key = detect.DetectRegistryVersion[i].Key;
							string valueName = detect.DetectRegistryVersion[i].ValueName;
					
							if(Rendavan.Util.VersionUtilities.GetVersionByReg(key, valueName, redirect, version))
								detect.DetectRegistryVersion[i].Version = version.ToString();
					
							if(detect.DetectRegistryVersion[i].Version != null && detect.DetectRegistryVersion[i].Version.Length > 0)
							{
								installedVersion = detect.DetectRegistryVersion[i].Version;
								break;
							}
						}
					break;
				}
				return installedVersion;
			}
		}

		/// <summary>Gets the disk space needed to download and install.</summary>
		public long DiskSpaceNeeded
		{
			get
			{
				return Package.DiskSpaceNeeded.Space;
			}
		}

		/// <summary>Gets the disk space needed to download.</summary>
		public long DownloadSize
		{
			get{ return DiskSpaceNeeded;}
		}
		
		/// <summary>Gets the title for this update in the format used by the Install GUI.</summary>
        public String Title
        {
			// An entry for the NLS language returns at once; otherwise the last default-language
			// entry found is used, then any earlier cached title.
			get
			{
				for( int i = 0; i < Package.Title.Descs.Length; i ++ )
				{
					if( StringUtilities.Compare(NlsResources.Instance.LanguageForReadmeAndLicense, Package.Title.Descs[i].Id.ToString(),true) )
						return (title = Package.Title.Descs[i].Value);
					
					if( StringUtilities.Compare(Package.Title.Default.ToString(), Package.Title.Descs[i].Id.ToString(),true) )
						title = Package.Title.Descs[i].Value;
				}
				return title;
			}
		}
		        
		/// <summary>Gets the install commands.</summary>
		public InstallCommands GetInstallCommands
		{
			get
			{
				// Null when the package has no Install element, or no install line in the NLS or
				// default language, so callers must check for null before use.
				InstallCommands	installCommands = null;
				if(Package.Install != null )
				{
                    installCommands = new InstallCommands();
					// The extract step is left out for PRELOAD repositories, matching the empty
					// file lists they get.
					if ( Package.ExtractCommand != null && RepositoryType != RepositoryTypes.PRELOAD)					
						installCommands.ExtractCommand = PathExpander.getExpandedPath( Package.ExtractCommand.Command );

					installCommands.LocalPath = this.LocalPath;
					installCommands.Type = Package.Install.Type;
                    installCommands.RC = Package.Install.RC;
					if( Package.Install.Type == InstallType.DEVICE )
					{
						// InfLineElement is null when the package has no INF command or no
						// language match.
						INFCmdElement line = InfLineElement;
						if (line == null) return null;
						installCommands.InfFile  = PathExpander.getExpandedPath(line.INFfile);
						installCommands.Manufacturer = line.MFG;
						installCommands.DeviceDescriptors = line.DeviceDesc;
					}
					else
					{
						CmdlineElement cmd = CmdlineElement;
						if (cmd == null) return null;
						installCommands.InstallCommand = PathExpander.getExpandedPath(cmd.Commad);
						installCommands.UserContext = cmd.UserContext;
					}
				}
				return installCommands;
			}
		}
		
		/// <summary>Gets the command line element for this update based upon the NLS language</summary>
		private CmdlineElement CmdlineElement
		{
			get
			{
				// An exact NLS language match returns at once; otherwise the last entry in the
				// default language is used, or null when none matches.
				CmdlineElement element = null;
				Language defaultLanguage = packageElement.Install.Default;
				foreach (CmdlineElement e in packageElement.Install.Cmdline)
				{
					if (e.Id.ToString() == NlsResources.Instance.LanguageForReadmeAndLicense) return e;
					if (e.Id == defaultLanguage) element = e;
				}
				return element;
			}
		}
		
		/// <summary>Gets the device install element for this update based upon the NLS language</summary>
		private INFCmdElement InfLineElement
		{
			get
			{
				INFCmdElement line = null;
				if( packageElement.Install.INFCmd == null ) return line;
				INFCmdElement[] lineArray = packageElement.Install.INFCmd;
				Language defaultLanguage = packageElement.Install.Default;
				foreach (INFCmdElement e in lineArray)
				{
					if (e.Id.ToString() == NlsResources.Instance.LanguageForReadmeAndLicense) return e;
					if (e.Id == defaultLanguage) line = e;
				}
				return line;
			}
		}

		/// <summary>Determines if a license file is needed based upon the NLS language</summary>
		public bool LicenseAvailable
		{
			get
			{
				// This calls the same language filter as GetLicenseFiles, so true means a license
				// exists in the NLS or default language.
				IList files = GetFiles(Package.Files.Licenses);
				if (files.Count > 0) return true;
				return false;
			}
		}

       /// <summary>Gets whether a readme is available or not</summary>
		public bool IsReadmeExist
		{
			get
			{
				IList files = GetFiles(Package.Files.Readmes);
				foreach (FileToDownloadBean f in files)
					if (System.IO.File.Exists(f.ServerPath)) return true;
				return false;
			}
		}

		/// <summary>Gets the install date.</summary>
		public long InstallDate
		{
			get{return installDate;}
			set{installDate = value;}
		}

		/// <summary>Gets the XML file size.</summary>
		public long XMLFileSize
		{
			get{return xMLFileSize;}
			set{xMLFileSize = value;}
		}

		/// <summary>Gets the URL for this update based upon the NLS language filtered from the OS language and then default</summary>
		public string URL
		{
			get
			{
				// Unlike Title, this selects by OS language through parseOsLang; the first OS
				// match wins over the last default-language match.
				if (Package.Url == null) return string.Empty;
				string nlsMatch = string.Empty;
				string defaultMatch = string.Empty;
								
				for( int i = 0; i < Package.Url.Descs.Length; i ++ )
				{
					if( LevelVersionParser.parseOsLang( Package.Url.Descs[i].Id.ToString(), EnvironmentManager.Instance.NLSOSLang ) )
					{
						nlsMatch= Package.Url.Descs[i].Desc;
						break;
					}

					if( StringUtilities.Compare(Package.Url.Descs[i].Id.ToString(), Package.Url.Default.ToString(),true) )
						defaultMatch = Package.Url.Descs[i].Desc;
				}

				if( nlsMatch.Length > 0 ) return nlsMatch;
				return defaultMatch;
			}
		}

		/// <summary>Gets the summary string for this update based upon the NLS language filtered from the OS language and then default</summary>
		public string Summary
		{
			get
			{
				if (Package.Summary == null) return string.Empty;
				string nlsMatch = string.Empty;
				string defaultMatch = string.Empty;

				for( int i = 0; i < Package.Summary.Descs.Length; i ++ )
				{
					if( LevelVersionParser.parseOsLang( Package.Summary.Descs[i].Id.ToString(), EnvironmentManager.Instance.NLSOSLang ) )
					{
						nlsMatch= Package.Summary.Descs[i].Desc;
						break;
					}

					if( StringUtilities.Compare(Package.Summary.Descs[i].Id.ToString(), Package.Summary.Default.ToString(),true) )
						defaultMatch = Package.Summary.Descs[i].Desc;
				}

				if( nlsMatch.Length > 0 ) return nlsMatch;
				return defaultMatch;
			}
		}
		
		/// <summary>Gets or sets the repository type. The type of update it is.</summary>
		public RepositoryTypes RepositoryType
		{
			get{ return repositoryType;}
			set{ repositoryType = value;}
		}
		
		#region Testing Main
        /// <summary>
        /// This is a manual console harness with a fixed descriptor path.
        /// </summary>
        public static void Main()
        {
			
			Update update = new Update(@"C:\coreq.xml");
            Language = "ES";

            Console.WriteLine(update.CmdlineElement.Commad.ToString());
            Console.WriteLine(update.FileName);
            Console.WriteLine(update.Id.ToString());
            Console.WriteLine(update.InfLineElement);
            Console.WriteLine(update.LicenseAvailable.ToString());
            Console.WriteLine(update.LocalPath);
            Console.WriteLine(update.Package.ToString());
            Console.WriteLine(update.ServerURL);
            Console.WriteLine(update.Status.ToString());
            Console.WriteLine(update.Title.ToString());
            IList list = update.GetExternalFiles();
            foreach (FileToDownloadBean file in list)
                update.printFileToDownloadBean(file);
            list = update.GetInstallerFiles();
            foreach (FileToDownloadBean file in list)
                update.printFileToDownloadBean(file);
            list = update.GetLicenseFiles();
            foreach (FileToDownloadBean file in list)
                update.printFileToDownloadBean(file);
            list = update.GetReadmeFiles();
            foreach (FileToDownloadBean file in list)
                update.printFileToDownloadBean(file);
			list = update.GetXmlDescriptorFile();
			foreach (FileToDownloadBean file in list)
				update.printFileToDownloadBean(file);
        }

        private void printFileToDownloadBean(FileToDownloadBean file)
        {        
            Console.WriteLine(file.CRC);
            Console.WriteLine(file.LocalPath);
            Console.WriteLine(file.ServerPath);
            Console.WriteLine(file.Size);
            Console.WriteLine(file.Status);
        }

		#endregion
	}
}

/*
 * Collects application settings from six registry layers into one Hashtable keyed by
 * EnviromentSettingName, and writes user changes back to the local machine layer.
 * RegistrySetting.GetSettings reads each layer in turn, and a later layer overwrites any value an
 * earlier one set. The shared LocalRegistrySetting singleton records in each entry's _saveback
 * flag whether a later policy layer overrode that entry, and SetSettings writes back only entries
 * that are still flagged, so GetSettings must run before SetSettings in the same process.
 * MatchingTable is a separate static lookup that tags each known key with a level for the layer it
 * was found in and answers whether that level still allows writing.
 */
using System;
using Microsoft.Win32;
using System.Collections;

namespace Rendavan.Environment
{
	/// <summary>
	/// Environment manager exceptions.
	/// </summary>
	///
	#region < EnvManRebootException >
	public class EnvManRebootException : Exception
	{
		/// <summary>
		/// Adds no members to Exception; the three constructors pass the message and cause straight
		/// to the base class.
		/// </summary>
		public EnvManRebootException(){ }
		public EnvManRebootException(string message):base(message){}
		public EnvManRebootException(string message,System.Exception cause):base(message,cause){}
	}
	#endregion
	#region < EnvManShutDownException >
	/// <summary>
	/// Same shape as EnvManRebootException: the three standard constructors and nothing else.
	/// </summary>
	public class EnvManShutDownException : Exception
	{
		public EnvManShutDownException(){ }
		public EnvManShutDownException(string message):base(message){}
		public EnvManShutDownException(string message,System.Exception cause):base(message,cause){}
	}
	#endregion
	#region < KeySetting >
	/// <summary>
	/// Describes one registry value: where it lives (root, key, type segment, subkey, field) and
	/// whether it is a single string or a string array. _root, _key and _keytype are not set by the
	/// constructors; RegistrySetting's constructor fills them in for every entry.
	/// </summary>
	public class KeySetting
	{
		/// <summary>
		/// Empty by default, so the path is just _key plus _subkey until RegistrySetting sets it.
		/// </summary>
		public string _keytype="";
		public string _root;
		public string _key;
		public EnviromentSettingName _name;
		protected string _subkey;
		protected string _field;
		protected bool  _isStringArray;
		protected bool  _isRootKey;
		/// <summary>
		/// Starts false, so the Value setter writes nothing until LocalRegistrySetting.ReadRegistry
		/// has switched it on.
		/// </summary>
		public	  bool  _saveback=false;
		/// <summary>
		/// Use this overload with isRootKey true for a value stored directly under _key, skipping
		/// both _keytype and _subkey's usual place under it.
		/// </summary>
		public KeySetting(EnviromentSettingName name,string subkey,string field,bool isStringArray,bool isRootKey)
		{
			_name=name;
			_subkey=subkey;
			_field=field;
			_isStringArray=isStringArray;
			_isRootKey=isRootKey;
		}
		/// <summary>
		/// Same as the five-argument constructor with isRootKey false, which is what nearly every
		/// entry in RegistrySetting uses.
		/// </summary>
		public KeySetting(EnviromentSettingName name,string subkey,string field,bool isStringArray)
		{
			_name=name;
			_subkey=subkey;
			_field=field;
			_isStringArray=isStringArray;
			_isRootKey=false;
		}
		/// <summary>
		/// Example: with _keytype "\\Preferences" and _subkey "\\UCSettings\\Log" the path is _key
		/// + "\\Preferences\\UCSettings\\Log"; a root-key entry with an empty _subkey reads _key
		/// itself.
		/// </summary>
		private string KeyPath
		{
			get
			{
				if(_isRootKey)
					return _key+_subkey;
				else
					return _key+_keytype+_subkey;
			}
		}
		/// <summary>
		/// Reads and writes through the static Settings helpers, picking the multi-string or
		/// single-string call from _isStringArray.
		/// </summary>
		public virtual object Value
		{
			get
			{
				// Any failure, such as a missing key or field, returns null; the readers in
				// RegistrySetting treat null as "not set in this layer".
				try
				{
					if(_isStringArray)
						return Settings.getRegistryValueSZM(_root,KeyPath,_field);
					return Settings.getRegistryValueSZ(_root,KeyPath,_field);
				}
				catch
				{
					return null;
				}
			}
			// The value is cast to string[] or string to match _isStringArray, so passing the
			// other type throws InvalidCastException. When _saveback is false the assignment is
			// silently dropped.
			set
			{
				if(_saveback)
					if(_isStringArray)
						Settings.setRegistryValueSZM(_root,KeyPath,_field,(string[])value);
					else
						Settings.setRegistryValueSZ(_root,KeyPath,_field,(string)value);
			}

		}
	}
	#endregion
	#region < AryStrLocalRepositoriesSetting >
	/// <summary>
	/// Stores a list as numbered single-string fields (field1, field2, and so on) instead of one
	/// multi-string value.
	/// </summary>
	public class AryStrLocalRepositoriesSetting : KeySetting
	{
		public AryStrLocalRepositoriesSetting(EnviromentSettingName name,string subkey,string field,bool isStringArray):base(name,subkey,field,isStringArray)
		{
		}
		public override object Value
		{
			get
			{
				// The list keeps the order in which values were found; the Hashtable is only an
				// upper-case index used to detect duplicates.
				ArrayList list=new ArrayList();
				Hashtable check=new Hashtable();
				// Fields 1 through 20 are read; the mapping table in MatchingTable registers the
				// same 20 field names.
				int iMaxRepo=20;
				for(int i=1;i<=iMaxRepo;i++)
				{
					try
					{
						// The path is always built with _keytype, whatever _isRootKey holds, and a
						// failure on any one field skips only that field.
						string item=Settings.getRegistryValueSZ(_root,_key+_keytype+_subkey,_field+i);
						if(item!=null)
						{
							item=item.Trim();
							// Duplicates are found case-insensitively, and the first spelling
							// wins. Example: " C:\\Repo ", "c:\\repo" and "" yield one item,
							// "C:\\Repo".
							if(item.Length>0 && !check.ContainsKey(item.ToUpper()))
							{
								check.Add(item.ToUpper(),item);
								list.Add(item);
							}
						}
					}
					catch{}
				}
				// An empty result is reported as null, so ReadRegistry treats a layer with no
				// repositories as unset.
				if(check.Count<=0)
					return null;
				else
				{
					// check and list always have the same count, because an item is added to both
					// or to neither.
					string [] items=new string[check.Count];
					list.CopyTo(items);
					return items;
				}
			}
			set
			{
				// Element i goes to field i+1, and fields past values.Length keep whatever they
				// held. Unlike the base class, this setter writes without checking _saveback.
				string [] values=(string[])value;
				for(int i=0;i<values.Length;i++)
					Settings.setRegistryValueSZ(_root,_key+_keytype+_subkey,_field+(i+1),values[i]);
			}
		}
	}
	#endregion
	#region < RegistrySetting >
	/// <summary>
	/// One registry layer: a fixed list of settings resolved against a given root, key and type
	/// segment.
	/// </summary>
	public class RegistrySetting
	{
		/// <summary>
		/// A field initializer, so each RegistrySetting instance gets its own entries and setting
		/// _root or _saveback on one layer never touches another.
		/// </summary>
		protected KeySetting [] _settings=new KeySetting [] 
			{
				// { KeySettingName},{Root Key},{Subkey},{Field},{IsString}
				// Billborad
				new KeySetting(EnviromentSettingName.LiveFeed,"\\UCSettings\\Billboard","LiveFeed",false),
				// local repository setting
				new KeySetting(EnviromentSettingName.LocalRepositoryBlockSize,"\\UCSettings\\LocalRepository","BlockSize",false),
				// general
				new KeySetting(EnviromentSettingName.RecoveryFlag,"\\UCSettings\\General","RecoveryFlag",false),
				new KeySetting(EnviromentSettingName.ClientLevel,"\\UCSettings\\General","ClientLevel",false),
				new KeySetting(EnviromentSettingName.ContactQuest,"\\UCSettings\\General","ContactQuest",false),
				new KeySetting(EnviromentSettingName.Disable,"\\UCSettings\\General","Disable",false),
				
				// test language
				new KeySetting(EnviromentSettingName.LanguageOverride,"","LanguageOverride",false,true),

				
				//connection
				new KeySetting(EnviromentSettingName.QuestTemporarilyUnavailable,"\\UCSettings\\Connection","QuestTemporarilyUnavailable",false),
				new KeySetting(EnviromentSettingName.QuestRetryAfter,"\\UCSettings\\Connection","QuestRetryAfter",false),
				new KeySetting(EnviromentSettingName.QuestUnavailableStartTime,"\\UCSettings\\Connection","QuestUnavailableStartTime",false),
				new KeySetting(EnviromentSettingName.Domains,"\\UCSettings\\Connection\\Domains","Domain",true),
				new KeySetting(EnviromentSettingName.SelectionServer,"\\UCSettings\\Connection","SelectionServer",false),
				new KeySetting(EnviromentSettingName.LoggerFileName,"\\UCSettings\\Log","FileName",false),
				new KeySetting(EnviromentSettingName.LoggerLevel,"\\UCSettings\\Log","Level",false),

				// scheduler
				new KeySetting(EnviromentSettingName.SchedulerInstalled,"\\UCSettings\\Scheduler","Installed",false),
				new KeySetting(EnviromentSettingName.SchedulerPath,"\\UCSettings\\Scheduler","Path",false),

				//https package
				new KeySetting(EnviromentSettingName.HTTPSPackageBlockSize,"\\UCSettings\\HTTPSPackageSettings","BlockSize",false),
				new KeySetting(EnviromentSettingName.HTTPSPackageRetryLimit,"\\UCSettings\\HTTPSPackageSettings","RetryLimit",false),
				new KeySetting(EnviromentSettingName.HTTPSPackageRetryWaitTime,"\\UCSettings\\HTTPSPackageSettings","RetryWaitTime",false),
				new KeySetting(EnviromentSettingName.HTTPSPackageServerName,"\\UCSettings\\HTTPSPackageSettings","ServerName",false),
				new KeySetting(EnviromentSettingName.HTTPSPackageDomains,"\\UCSettings\\HTTPSPackageSettings","Domains",true),

				//https hello
				new KeySetting(EnviromentSettingName.HTTPSHelloBlockSize,"\\UCSettings\\HTTPSHelloSettings","BlockSize",false),
				new KeySetting(EnviromentSettingName.HTTPSHelloRetryLimit,"\\UCSettings\\HTTPSHelloSettings","RetryLimit",false),
				new KeySetting(EnviromentSettingName.HTTPSHelloRetryWaitTime,"\\UCSettings\\HTTPSHelloSettings","RetryWaitTime",false),
				new KeySetting(EnviromentSettingName.HTTPSHelloServerName,"\\UCSettings\\HTTPSHelloSettings","ServerName",false),
				new KeySetting(EnviromentSettingName.HTTPSHelloDomains,"\\UCSettings\\HTTPSHelloSettings","Domains",true),
				
				// runtime
				new KeySetting(EnviromentSettingName.InvokeStyle,"\\UCSettings\\RunTime","InvokeStyle",false),
				new KeySetting(EnviromentSettingName.HelpFileName,"\\UCSettings\\RunTime","HelpFileName",false),
				new KeySetting(EnviromentSettingName.MTM,"\\UCSettings\\RunTime","MTM",false),
				new KeySetting(EnviromentSettingName.NLSOS,"\\UCSettings\\RunTime","NLSOS",false),
				new KeySetting(EnviromentSettingName.QOS,"\\UCSettings\\RunTime","QOS",false),
				new KeySetting(EnviromentSettingName.NLSOSLang,"\\UCSettings\\RunTime","NLSOSLang",false),
				new KeySetting(EnviromentSettingName.QOSLang,"\\UCSettings\\RunTime","QOSLang",false),
				new KeySetting(EnviromentSettingName.ActiveLanguage,"\\UCSettings\\RunTime","ActiveLanguage",false),
				new KeySetting(EnviromentSettingName.Vendor,"\\UCSettings\\RunTime","Vendor",false),

				// deferred package
				new KeySetting(EnviromentSettingName.Valid_TimeSpan,"\\UCSettings\\DeferredPackages","Valid_TimeSpan",false),

				// general
				new KeySetting(EnviromentSettingName.IgnoreRMLicCRCSize,"\\UserSettings\\General","IgnoreRMLicCRCSize",false),
				new KeySetting(EnviromentSettingName.AskBeforeClosing,"\\UserSettings\\General","AskBeforeClosing",false),
				new KeySetting(EnviromentSettingName.DisplayInformationScreen,"\\UserSettings\\General","DisplayInformationScreen",false),
				new KeySetting(EnviromentSettingName.DisplayLicenseNotice,"\\UserSettings\\General","DisplayLicenseNotice",false),
				new KeySetting(EnviromentSettingName.DisplayLicenseNoticeSU,"\\UserSettings\\General","DisplayLicenseNoticeSU",false),
				new KeySetting(EnviromentSettingName.UNCMaxAttempts,"\\UserSettings\\General","UNCMaxAttempts",false),
				new KeySetting(EnviromentSettingName.DebugEnable,"\\UserSettings\\General","DebugEnable",false),
				new AryStrLocalRepositoriesSetting(EnviromentSettingName.AryStrLocalRepositories,"\\UserSettings\\General","RepositoryLocation",false),
				// connection
				new KeySetting(EnviromentSettingName.User,"\\UserSettings\\Connection","User",false),
				new KeySetting(EnviromentSettingName.Password,"\\UserSettings\\Connection","Password",false),
				new KeySetting(EnviromentSettingName.CSMaxAttempts,"\\UserSettings\\Connection","CSMaxAttempts",false),
				// scheduler
				new KeySetting(EnviromentSettingName.SchedulerAbility,"\\UserSettings\\Scheduler","SchedulerAbility",false),
				new KeySetting(EnviromentSettingName.SchedulerLock,"\\UserSettings\\Scheduler","SchedulerLock",false),
				new KeySetting(EnviromentSettingName.SchedulerSearchMode,"\\UserSettings\\Scheduler","SearchMode",false),
				new KeySetting(EnviromentSettingName.SchedulerNotifyOptions,"\\UserSettings\\Scheduler","NotifyOptions",false),
				new KeySetting(EnviromentSettingName.SchedulerFrecuency,"\\UserSettings\\Scheduler","Frequency",false),
				new KeySetting(EnviromentSettingName.SchedulerRunOn,"\\UserSettings\\Scheduler","RunOn",false),
				new KeySetting(EnviromentSettingName.SchedulerRunAt,"\\UserSettings\\Scheduler","RunAt",false),

				//Extras
				new KeySetting(EnviromentSettingName.Extras,"\\UserSettings\\General","ExtrasTab",false),

			 //IgnoreLocalLicense

				new KeySetting (EnviromentSettingName.IgnoreLocalLicense,"\\UserSettings\\General","IgnoreLocalLicense",false)
			};
		/// <summary>
		/// Gives every entry the same root hive name, base key and type segment; policy layers pass
		/// an empty keytype so their paths skip that segment.
		/// </summary>
		public RegistrySetting(string root,string key,string keytype)
		{
			for(int i=0;i<_settings.Length;i++)
			{
				_settings[i]._root=root;
				_settings[i]._key=key;
				// _keytype : For Install Machine, Install User\
				_settings[i]._keytype=keytype;
			}
		}
		/// <summary>
		/// Copies each non-null value into the table under its setting name, replacing any value an
		/// earlier layer put there.
		/// </summary>
		public virtual void ReadRegistry(Hashtable settings)
		{
			for(int i=0;i<_settings.Length;i++)
				if(_settings[i].Value!=null)
				{
					// Value is read from the registry again for each use here, since the getter
					// does not cache.
					if(!settings.ContainsKey(_settings[i]._name))
						settings.Add(_settings[i]._name,_settings[i].Value);
					else
						settings[_settings[i]._name]=_settings[i].Value;
					// turn off saveback when loading settings
					KeySetting local=LocalRegistrySetting.Instance.GetKeySetting(_settings[i]._name);
					// Once a layer read after the local one supplies a value, the matching local
					// entry stops being written back, so SetSettings cannot overwrite a value that
					// a policy enforces. Layers read before the local one get no such effect,
					// because the local read sets every flag back to true.
					if(local!=null)
						local._saveback=false;
				}
		}
		/// <summary>
		/// Non-local layers write nothing; only LocalRegistrySetting overrides this.
		/// </summary>
		public virtual void WriteRegistry(Hashtable settings)
		{
		}

		// called by UserSettings frame.
		public static void SetSettings(Hashtable settings)
		{
			// Goes through the singleton so the _saveback flags set by the last GetSettings decide
			// which entries are written.
			LocalRegistrySetting.Instance.WriteRegistry(settings);
		}
		/// <summary>
		/// Six layers are read from weakest to strongest; the value left in the table for a name
		/// comes from the last layer that had it.
		/// </summary>
		public static void GetSettings(Hashtable settings)
		{
			// in order of precedence
			new PolicyRegistrySetting("HKEY_LOCAL_MACHINE","Software\\Evritra\\System Update\\User Defaults","\\Preferences").ReadRegistry(settings);
			// Both layers above are read before the local one, so the local machine values replace
			// theirs.
			new PolicyRegistrySetting("HKEY_CURRENT_USER","Software\\Evritra\\System Update","\\Preferences").ReadRegistry(settings);
			// Throws if a required local value is missing, and the three policy layers below are
			// then not read.
			LocalRegistrySetting.Instance.ReadRegistry(settings);
			// The policy layers use an empty type segment, so their paths are key plus subkey.
			new PolicyRegistrySetting("HKEY_LOCAL_MACHINE","Software\\Policies\\Evritra\\System Update\\User Defaults","").ReadRegistry(settings);
			new PolicyRegistrySetting("HKEY_CURRENT_USER","Software\\Policies\\Evritra\\System Update","").ReadRegistry(settings);
			new PolicyRegistrySetting("HKEY_LOCAL_MACHINE","Software\\Policies\\Evritra\\System Update","").ReadRegistry(settings);
		}
	}
	#endregion
	#region < LocalRegistrySetting >
	/// <summary>
	/// The writable layer. A single shared instance is used so the flags set while reading survive
	/// until the next write.
	/// </summary>
	public class LocalRegistrySetting : RegistrySetting
	{
		/// <summary>
		/// Created on first use of Instance and kept for the life of the process.
		/// </summary>
		private static LocalRegistrySetting instance;
		private LocalRegistrySetting(string root,string key,string keytype):base(root,key,keytype)
		{
		}
		/// <summary>
		/// Each entry is marked writable before it is read. A null value aborts the whole read with
		/// an exception, so GetSettings then never applies the policy layers after it; only the
		/// language override and the repository list may be unset.
		/// </summary>
		public override void ReadRegistry(Hashtable settings)
		{
			for(int i=0;i<_settings.Length;i++)
			{
				_settings[i]._saveback=true;
				if(_settings[i].Value!=null)
				{
					// A name missing from the table, or one present but holding null, is added;
					// any other value is replaced.
					if(settings[_settings[i]._name]==null)
						settings.Add(_settings[i]._name,_settings[i].Value);
					else
						settings[_settings[i]._name]=_settings[i].Value;
				}
				else if(_settings[i]._name!=EnviromentSettingName.LanguageOverride && _settings[i]._name!=EnviromentSettingName.AryStrLocalRepositories)
				{
					throw new Exception("Read registry "+_settings[i]._name+" failed!");
				}
			}
		}
		/// <summary>
		/// Writes an entry only when its flag is still on and the table has a non-null value for
		/// it; entries a later policy layer supplied are skipped.
		/// </summary>
		public override void WriteRegistry(Hashtable settings)
		{
			for(int i=0;i<_settings.Length;i++)
				if(_settings[i]._saveback && settings[_settings[i]._name]!=null)
					_settings[i].Value=settings[_settings[i]._name];
		}
		/// <summary>
		/// The local layer always uses the machine hive and the "\\Preferences" type segment.
		/// </summary>
		public static LocalRegistrySetting Instance
		{
			get
			{
				if(instance==null)
					instance=new LocalRegistrySetting("HKEY_LOCAL_MACHINE","Software\\Evritra\\System Update","\\Preferences");
				return instance;
			}
		}
		/// <summary>
		/// Linear search that returns the first entry with that name, or null when none has it.
		/// </summary>
		public KeySetting GetKeySetting(EnviromentSettingName keyname)
		{
			for(int i=0;i<_settings.Length;i++)
				if(_settings[i]._name==keyname)
					return _settings[i];
			return null;
		}
	}
	#endregion
	#region < PolicyRegistrySetting >
	public class PolicyRegistrySetting : RegistrySetting
	{
		/// <summary>
		/// Adds nothing to RegistrySetting; it only names the read-only layers built in
		/// GetSettings.
		/// </summary>
		public PolicyRegistrySetting(string root,string key,string keytype):base(root,key,keytype)
		{
		}
	}
	#endregion	
	#region < Mapping Table >
	/// <summary>
	/// Four static ArrayLists used in parallel: index i in each belongs to the same setting, so
	/// they must only grow together through AddItem.
	/// </summary>
	public class MatchingTable
	{
		// private fields for the matching VariableName, KeyName, 
		// KeyLevel, KeyPath.
		private static ArrayList KeyName = new ArrayList();
		private static ArrayList VariableName = new ArrayList();
		private static ArrayList KeyLevel=new ArrayList();
		private static ArrayList KeyPath=new ArrayList();

		/// <summary>
		/// Calling this or CreateMappingTable more than once appends a second copy of every row;
		/// lookups stop at the first match, so the copies are never reached.
		/// </summary>
		public static void Table() 
		{
			CreateMappingTable();
		}
		/// <summary>
		/// Every row starts at level 0 until GetLevel changes it. Strings are trimmed here, and
		/// lookups also trim and lower-case, so casing in the rows does not matter.
		/// </summary>
		public static void AddItem(string variablename, string keyname, string keypath, int keylevel)
		{
			VariableName.Add(variablename.Trim());
			KeyName.Add(keyname.Trim());
			KeyLevel.Add(keylevel);
			KeyPath.Add(keypath.Trim());
		}
		// fill the mapping table.
		public static void CreateMappingTable()
		{
			// user

			AddItem("askBeforeClosing","askBeforeClosing","UserSettings\\General",0);
			AddItem("displayInformationScreen","displayInformationScreen","UserSettings\\General",0);
			AddItem("displayLicenseNotice","displayLicenseNotice","UserSettings\\General",0);
			AddItem("displayLicenseNoticeSU","displayLicenseNoticeSU","UserSettings\\General",0);
			AddItem("IgnoreRMLicCRCSize","IgnoreRMLicCRCSize","UserSettings\\General",0);
			// Registers RepositoryLocation1 through RepositoryLocation20, the same numbered fields
			// AryStrLocalRepositoriesSetting reads.
			for(int i=1;i<=20;i++)
				AddItem("RepositoryLocation" + i , "RepositoryLocation" + i,"UserSettings\\General",0);
			// general
			AddItem("uNCMaxAttempts","uNCMaxAttempts","UserSettings\\General",0);
			AddItem("debugEnable","debugEnable","UserSettings\\General",0);
			// The variable name and the registry value name can differ, as here; lookups match
			// only on the key name and path.
			AddItem("extras","ExtrasTab","UserSettings\\General",0);
			AddItem("ignoreLocalLicense","IgnoreLocalLicense","UserSettings\\General",0);
			// connection
			AddItem("user","user","UserSettings\\Connection",0);
			AddItem("password","password","UserSettings\\Connection",0);
			AddItem("cSMaxAttempts","cSMaxAttempts","UserSettings\\Connection",0);

			// scheduler 
			AddItem("schedulerAbility","schedulerAbility","UserSettings\\Scheduler",0);
			AddItem("schedulerLock","schedulerLock","UserSettings\\Scheduler",0);
			AddItem("schedulerSearchMode","SearchMode","UserSettings\\Scheduler",0);
			AddItem("schedulerNotifyOptions"  ,"NotifyOptions","UserSettings\\Scheduler",0);
			AddItem("schedulerFrecuency","Frequency","UserSettings\\Scheduler",0);
			AddItem("schedulerRunOn","RunOn","UserSettings\\Scheduler",0);
			AddItem("schedulerRunAt","RunAt","UserSettings\\Scheduler",0);

			// env
			// billboard
			AddItem("liveFeed","LiveFeed","UCSettings\\Billboard",0);
			// localRepository
			AddItem("localRepositoryBlockSize","blocksize","UCSettings\\localRepository",0);
			// repositoryWorkAround
			AddItem("disable","disable","UCSettings\\general",0);
			AddItem("activeLanguage","activelanguage","UCSettings\\RunTime",0);
			AddItem("recoveryFlag","recoveryFlag","UCSettings\\general",0);
			AddItem("clientLevel","ClientLevel","UCSettings\\general",0);
			AddItem("contactQuest","contactQuest","UCSettings\\general",0);
			AddItem("helloClientLevel","helloClientLevel","UCSettings\\general",0);
			
			// filter
			AddItem("questTemporarilyUnavailable","questTemporarilyUnavailable","UCSettings\\Connection",0);
			AddItem("questRetryAfter","questRetryAfter","UCSettings\\Connection",0);
			AddItem("questUnavailableStartTime","questUnavailableStartTime","UCSettings\\Connection",0);
			AddItem("domains","domain","UCSettings\\Connection\\domains",0);
			AddItem("selectionServer","selectionserver","UCSettings\\Connection",0);
			// log
			AddItem("loggerFileName","filename","UCSettings\\log",0);
			AddItem("loggerLevel","level","UCSettings\\log",0);
			// scheduler
			AddItem("installed","installed","UCSettings\\Scheduler",0);
			AddItem("path","path","UCSettings\\Scheduler",0);
			// https package setting
			AddItem("hTTPSPackageBlockSize","BlockSize","UCSettings\\HTTPSPackageSettings",0);
			AddItem("hTTPSPackageRetryLimit","RetryLimit","UCSettings\\HTTPSPackageSettings",0);
			AddItem("hTTPSPackageRetryWaitTime","RetryWaitTime","UCSettings\\HTTPSPackageSettings",0);
			AddItem("hTTPSPackageServerName","ServerName","UCSettings\\HTTPSPackageSettings",0);
			AddItem("hTTPSPackageDomains","domains","UCSettings\\HTTPSPackageSettings",0);
			// https hello setting
			AddItem("hTTPSHelloBlockSize","blocksize","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloRetryLimit","retrylimit","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloRetryWaitTime","RetryWaitTime","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloMaxRedirects","MaxRedirects","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloServerName","ServerName","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloDomains","domains","UCSettings\\HTTPSHelloSettings",0);
			// runtime
			AddItem("invokeStyle","invokeStyle","UCSettings\\Runtime",0);
			AddItem("mTM","mTM","UCSettings\\Runtime",0);
			AddItem("nLSOS","nLSOS","UCSettings\\Runtime",0);
			AddItem("qOS","qOS","UCSettings\\Runtime",0);
			AddItem("nLSOSLang","nLSOSLang","UCSettings\\Runtime",0);
			AddItem("qOSLang","qOSLang","UCSettings\\Runtime",0);
			AddItem("vendor","vendor","UCSettings\\Runtime",0);
			AddItem("helpFileName","helpFileName","UCSettings\\Runtime",0);
			// deferred binary settings
			AddItem("valid_TimeSpan","valid_TimeSpan","UCSettings\\DeferredPackages",0);

		}
		
		/// <summary>
		/// Case-insensitive search by key name alone. When nothing matches it returns
		/// KeyName.Count, which is not a valid index.
		/// </summary>
		public int GetIndexOf(string key)
		{
			int i=0;
			for(; i < KeyName.Count; i++)
			{
				if (KeyName[i].ToString().Trim().ToLower()==key.Trim().ToLower())
					break;
			}
			return i;
		}
		
		/// <summary>
		/// GetLevel
		/// Changes the KeyLevel of KeyPath based on the KeyName and the root. 
		/// </summary>
		/// <param name="root"></param>
		/// <param name="key"></param>
		/// <param name="field"></param>
		public static void GetLevel(string root, string key, string field)
		{
			// Any exception, such as a null argument, is shown in a message box and not rethrown.
			try
			{
				int i = 0;
				// A row matches when the field equals its key name and the key ends with its key
				// path. Example: key "...\\Preferences\\UCSettings\\Log" with field "Level"
				// matches the row with key name "level" and key path "UCSettings\\log".
				for (i = 0; i < KeyName.Count; i++)
				{
					//root: HKEY_LOCAL_MACHINE
					//key: Software\Policies\Evritra\System Update\User Defaults
					//field: debugeEnable
					//KeyPath: Software\Policies\Evritra\System Update\User Defaults
					if ((KeyName[i].ToString().Trim().ToLower() == field.Trim().ToLower()) && key.Trim().ToLower().EndsWith(KeyPath[i].ToString().Trim().ToLower()))
					{
						// Both sides are lower-cased so the prefix tests below ignore case.
						string totalkeypath = root.ToLower().Trim() + "\\" + key.ToLower().Trim();	// HKEY_LOCAL_MACHINE\Software\Policies\Evritra\System Update\User Defaults
						// Prefixes are tried in this order and the first one that matches sets the
						// level; a User Defaults prefix is tried before the shorter one it extends.
						// A larger number is a stronger layer, and 6 is the machine-wide policy.
						if (totalkeypath.StartsWith("HKEY_LOCAL_MACHINE\\Software\\Policies\\Evritra\\System Update\\User Defaults".ToLower().Trim())) // HKEY_LOCAL_MACHINE\Software\Policies\Evritra\System Update\User Defaults
						{
							KeyLevel[i] = 4;
							// Each break leaves the row loop, so at most one row's level changes
							// per call. If no prefix fits, the loop goes on to later rows.
							break;
						}
						else if (totalkeypath.StartsWith("HKEY_LOCAL_MACHINE\\Software\\Policies\\Evritra\\System Update".ToLower().Trim()))	// HKEY_LOCAL_MACHINE\software\policies\Evritra\System update
						{
							// The levels run 1 to 6 in the same order GetSettings reads the
							// layers, from machine User Defaults to machine policy.
							KeyLevel[i] = 6;
							break; 
						}
						else if (totalkeypath.StartsWith("HKEY_CURRENT_USER\\Software\\Policies\\Evritra\\System Update".ToLower().Trim()))	// HKEY_CURRENT_USER\software\policies\Evritra\System update
						{
							KeyLevel[i] = 5;
							break;
						}
						else if (totalkeypath.StartsWith("HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update\\User Defaults".ToLower().Trim()))	// HKEY_LOCAL_MACHINE\Software\Evritra\System Update\User Defaults
						{
							KeyLevel[i] = 1;
							break;
						}
						else if (totalkeypath.StartsWith("HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update".ToLower().Trim()))	// HKEY_LOCAL_MACHINE\Software\Evritra\System Update
						{
							KeyLevel[i] = 3;
							break;
						}
						else if (totalkeypath.StartsWith("HKEY_CURRENT_USER\\Software\\Evritra\\System Update".ToLower().Trim()))	// HKEY_CURRENT_USER\Software\Evritra\System Update
						{
							KeyLevel[i] = 2;
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Uses Windows Forms directly, so a failure here needs a UI context to be seen.
				System.Windows.Forms.MessageBox.Show (e.Message);
			}
		}

		/// <summary>
		/// Looks up the first row matching field and key by the same rule GetLevel uses, and
		/// reports whether its level allows writing.
		/// </summary>
		public static bool WriteOrNot(string root, string key, string field)
		{
			int i = 0;
			bool ifWriteOrNot = false;
			for (i = 0; i < KeyName.Count; i++)
			{
				if (KeyName[i].ToString().Trim().ToLower() == field.Trim().ToLower() && key.Trim().ToLower().EndsWith(KeyPath[i].ToString().Trim().ToLower()))
				{
					// Levels 0 to 3 mean the value was never tagged or came only from non-policy
					// layers, so writing is allowed; 4 to 6 are policy layers. Example: a key last
					// tagged under the current user's policy path has level 5 and returns false.
					if (System.Convert.ToInt32(KeyLevel[i].ToString(), 10) <= 3)
						ifWriteOrNot = true;
					else ifWriteOrNot = false;
					break;
				}
			}
			// False when no row matches, so unknown fields are never reported as writable.
			return ifWriteOrNot;
		}
	}
	#endregion
}

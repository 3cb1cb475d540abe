using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Rendavan.Util.Log;

namespace Rendavan.Environment
{
	/// <summary>
	/// The program's settings: loaded once through the layered registry readers (RegistrySetting),
	/// each change written back to the local layer where no policy supplies the value and the
	/// MatchingTable allows it.
	/// </summary>
	public class EnvironmentManager
	{
		private const string ROOT = "HKEY_LOCAL_MACHINE";
		private const string KEY = "Software\\Evritra\\System Update";
		private const string GENERAL = KEY + "\\Preferences\\UCSettings\\General";
		private const string RECOVERY_FLAG = "RecoveryFlag";
		private const string YES = "YES";

		private static EnvironmentManager instance;
		private static readonly object sync = new object();
		private static bool tableCreated = false;
		private static bool packageFromUser = false;
		private Hashtable settings = new Hashtable();
		private bool repositorySwitch = false;

		/// <summary>
		/// Loads the settings. When the local layer cannot be read, the shipped defaults are
		/// imported and EnvManRebootException asks for a restart; if that was already tried,
		/// EnvManShutDownException is thrown.
		/// </summary>
		private EnvironmentManager()
		{
			lock (typeof(MatchingTable))
			{
				if (!tableCreated)
				{
					MatchingTable.Table();
					tableCreated = true;
				}
			}
			try
			{
				RegistrySetting.GetSettings(settings);
			}
			catch (Exception e)
			{
				Recover(e);
			}
			if (YES == RecoveryFlag)
				RecoveryFlag = "NO";
			RendavanLogger.Instance.Configure(LoggerFileName, LoggerLevel);
		}

		private static void Recover(Exception cause)
		{
			string flag = null;
			try
			{
				flag = Settings.getRegistryValueSZ(ROOT, GENERAL, RECOVERY_FLAG);
			}
			catch (Exception)
			{
			}
			if (YES == flag)
				throw new EnvManShutDownException("The settings could not be recovered.", cause);
			RendavanLogger.Instance.Warning("The settings could not be read; importing the defaults.", cause);
			Settings.ImportRegFile(InstallDirectory + "default\\default.reg", false);
			Settings.setRegistryValueSZ(ROOT, GENERAL, RECOVERY_FLAG, YES);
			// Without administrator rights the flag is queued in the pending .reg file.
			if (File.Exists(Settings.RegFile))
				Settings.ImportRegFile(Settings.RegFile, true);
			throw new EnvManRebootException("The default settings were restored.", cause);
		}

		private void Set(EnviromentSettingName name, object value)
		{
			settings[name] = value;
			LocalRegistrySetting.Instance.GetKeySetting(name).Value = value;
		}

		/// <summary>
		/// The one instance; the first access loads the settings.
		/// </summary>
		public static EnvironmentManager Instance
		{
			get
			{
				lock (sync)
				{
					if (instance == null)
						instance = new EnvironmentManager();
					return instance;
				}
			}
		}

		/// <summary>
		/// The install folder (HKLM\Software\Evritra\System Update\InstallationDir), ending with a
		/// separator; "" when it is not set.
		/// </summary>
		public static string InstallDirectory
		{
			get
			{
				string dir = null;
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(KEY);
					if (key != null)
					{
						dir = key.GetValue("InstallationDir") as string;
						key.Close();
					}
				}
				catch (Exception)
				{
				}
				if (dir == null || dir == "")
					return "";
				if (!dir.EndsWith("\\") && !dir.EndsWith("/"))
					dir += Path.DirectorySeparatorChar;
				return dir;
			}
		}

		/// <summary>
		/// Whether the user is an administrator, who writes the registry directly.
		/// </summary>
		public static bool IsAdministrator
		{
			get
			{
				try
				{
					System.Security.Principal.WindowsPrincipal p = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
					return p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Whether the system is Windows Vista or later.
		/// </summary>
		public static bool IsWindowsVista
		{
			get
			{
				OperatingSystem os = System.Environment.OSVersion;
				return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
			}
		}

		/// <summary>
		/// Whether registry reads try the 64-bit view first (a 64-bit system).
		/// </summary>
		public static bool RegSwitch
		{
			get { return System.Environment.Is64BitOperatingSystem; }
		}

		/// <summary>
		/// Whether the user started the installation from the GUI.
		/// </summary>
		public static bool PackageFromUser
		{
			get { return packageFromUser; }
			set { packageFromUser = value; }
		}

		/// <summary>
		/// The program's version.
		/// </summary>
		public static string Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		/// <summary>
		/// The date the program was built.
		/// </summary>
		public static string BuildDate
		{
			get { return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToShortDateString(); }
		}

		/// <summary>
		/// The GUI skin: the vendor's, else THINK.
		/// </summary>
		public string Skin
		{
			get { return Vendor == "EVRITRA" ? Vendor : "THINK"; }
		}

		/// <summary>
		/// The user agent sent with HTTP requests.
		/// </summary>
		public string HTTPCustomHeader
		{
			get { return "System Update/" + Version; }
		}

		/// <summary>
		/// Whether the registration billboard shows: the registration tool is installed.
		/// </summary>
		public bool RegistrationBillboard
		{
			get { return File.Exists(InstallDirectory + "RendavanRegistration\\RendavanRegistration.exe"); }
		}

		/// <summary>
		/// Whether the repositories given on the command line replace the stored ones for this run.
		/// </summary>
		public bool RepositorySwitch
		{
			get { return repositorySwitch; }
			set { repositorySwitch = value; }
		}

		/// <summary>
		/// The local repositories; a list given while RepositorySwitch is on is not stored.
		/// </summary>
		public string[] AryStrLocalRepositories
		{
			get { return (string[])settings[EnviromentSettingName.AryStrLocalRepositories]; }
			set
			{
				if (repositorySwitch)
					settings[EnviromentSettingName.AryStrLocalRepositories] = value;
				else
					Set(EnviromentSettingName.AryStrLocalRepositories, value);
			}
		}

		/// <summary>
		/// Sets a value in a .reg file: "path" names the key (HKLM, HKCU, ... or the full hive
		/// name), "variable" the value. The key is added when the file does not hold it.
		/// </summary>
		public void RegFileEditor(string file, string path, string variable, string value)
		{
			string key = "[" + path.Replace("HKLM\\", "HKEY_LOCAL_MACHINE\\").Replace("HKCU\\", "HKEY_CURRENT_USER\\") + "]";
			string entry = "\"" + variable + "\"=\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			Encoding encoding;
			ArrayList lines = new ArrayList();
			using (StreamReader reader = new StreamReader(file, true))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					lines.Add(line);
				encoding = reader.CurrentEncoding;
			}
			int section = -1;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = ((string)lines[i]).Trim();
				if (line.StartsWith("["))
					section = String.Compare(line, key, true) == 0 ? i : -1;
				else if (section >= 0 && line.ToLower().StartsWith("\"" + variable.ToLower() + "\"="))
				{
					lines[i] = entry;
					section = -2;
					break;
				}
			}
			if (section != -2)
			{
				int at = lines.Count;
				for (int i = 0; i < lines.Count; i++)
					if (String.Compare(((string)lines[i]).Trim(), key, true) == 0)
						at = i + 1;
				if (at == lines.Count)
				{
					lines.Add("");
					lines.Add(key);
					at = lines.Count;
				}
				lines.Insert(at, entry);
			}
			using (StreamWriter writer = new StreamWriter(file, false, encoding))
				foreach (string line in lines)
					writer.WriteLine(line);
		}

		/// <summary>
		/// The AskBeforeClosing setting.
		/// </summary>
		public string AskBeforeClosing
		{
			get { return (string)settings[EnviromentSettingName.AskBeforeClosing]; }
			set { Set(EnviromentSettingName.AskBeforeClosing, value); }
		}

		/// <summary>
		/// The CSMaxAttempts setting.
		/// </summary>
		public string CSMaxAttempts
		{
			get { return (string)settings[EnviromentSettingName.CSMaxAttempts]; }
		}

		/// <summary>
		/// The ClientLevel setting.
		/// </summary>
		public string ClientLevel
		{
			get { return (string)settings[EnviromentSettingName.ClientLevel]; }
		}

		/// <summary>
		/// The ContactQuest setting.
		/// </summary>
		public string ContactQuest
		{
			get { return (string)settings[EnviromentSettingName.ContactQuest]; }
		}

		/// <summary>
		/// The DisplayInformationScreen setting.
		/// </summary>
		public string DisplayInformationScreen
		{
			get { return (string)settings[EnviromentSettingName.DisplayInformationScreen]; }
			set { Set(EnviromentSettingName.DisplayInformationScreen, value); }
		}

		/// <summary>
		/// The DisplayLicenseNotice setting.
		/// </summary>
		public string DisplayLicenseNotice
		{
			get { return (string)settings[EnviromentSettingName.DisplayLicenseNotice]; }
			set { Set(EnviromentSettingName.DisplayLicenseNotice, value); }
		}

		/// <summary>
		/// The DisplayLicenseNoticeSU setting.
		/// </summary>
		public string DisplayLicenseNoticeSU
		{
			get { return (string)settings[EnviromentSettingName.DisplayLicenseNoticeSU]; }
			set { Set(EnviromentSettingName.DisplayLicenseNoticeSU, value); }
		}

		/// <summary>
		/// The Domains setting.
		/// </summary>
		public string[] Domains
		{
			get { return (string[])settings[EnviromentSettingName.Domains]; }
		}

		/// <summary>
		/// The HTTPSPackageBlockSize setting.
		/// </summary>
		public string HTTPSPackageBlockSize
		{
			get { return (string)settings[EnviromentSettingName.HTTPSPackageBlockSize]; }
		}

		/// <summary>
		/// The HTTPSPackageDomains setting.
		/// </summary>
		public string[] HTTPSPackageDomains
		{
			get { return (string[])settings[EnviromentSettingName.HTTPSPackageDomains]; }
		}

		/// <summary>
		/// The HTTPSPackageRetryLimit setting.
		/// </summary>
		public string HTTPSPackageRetryLimit
		{
			get { return (string)settings[EnviromentSettingName.HTTPSPackageRetryLimit]; }
		}

		/// <summary>
		/// The HTTPSPackageRetryWaitTime setting.
		/// </summary>
		public string HTTPSPackageRetryWaitTime
		{
			get { return (string)settings[EnviromentSettingName.HTTPSPackageRetryWaitTime]; }
		}

		/// <summary>
		/// The HTTPSPackageServerName setting.
		/// </summary>
		public string HTTPSPackageServerName
		{
			get { return (string)settings[EnviromentSettingName.HTTPSPackageServerName]; }
		}

		/// <summary>
		/// The IgnoreLocalLicense setting.
		/// </summary>
		public string IgnoreLocalLicense
		{
			get { return (string)settings[EnviromentSettingName.IgnoreLocalLicense]; }
		}

		/// <summary>
		/// The HelpFileName setting: the help file in the language's folder.
		/// </summary>
		public string HelpFileName
		{
			get { return (string)settings[EnviromentSettingName.HelpFileName]; }
		}

		/// <summary>
		/// The LanguageOverride setting: the language used instead of the system's, when set.
		/// </summary>
		public string LanguageOverride
		{
			get { return (string)settings[EnviromentSettingName.LanguageOverride]; }
		}

		/// <summary>
		/// The InvokeStyle setting.
		/// </summary>
		public string InvokeStyle
		{
			get { return (string)settings[EnviromentSettingName.InvokeStyle]; }
		}

		/// <summary>
		/// The LiveFeed setting.
		/// </summary>
		public string LiveFeed
		{
			get { return (string)settings[EnviromentSettingName.LiveFeed]; }
		}

		/// <summary>
		/// The LocalRepositoryBlockSize setting.
		/// </summary>
		public string LocalRepositoryBlockSize
		{
			get { return (string)settings[EnviromentSettingName.LocalRepositoryBlockSize]; }
		}

		/// <summary>
		/// The LoggerFileName setting.
		/// </summary>
		public string LoggerFileName
		{
			get { return (string)settings[EnviromentSettingName.LoggerFileName]; }
		}

		/// <summary>
		/// The LoggerLevel setting.
		/// </summary>
		public string LoggerLevel
		{
			get { return (string)settings[EnviromentSettingName.LoggerLevel]; }
		}

		/// <summary>
		/// The Valid_TimeSpan setting: the days a deferred update stays valid.
		/// </summary>
		public string Valid_TimeSpan
		{
			get { return (string)settings[EnviromentSettingName.Valid_TimeSpan]; }
			set { Set(EnviromentSettingName.Valid_TimeSpan, value); }
		}

		/// <summary>
		/// The MTM setting.
		/// </summary>
		public string MTM
		{
			get { return (string)settings[EnviromentSettingName.MTM]; }
			set { Set(EnviromentSettingName.MTM, value); }
		}

		/// <summary>
		/// The NLSOSLang setting.
		/// </summary>
		public string NLSOSLang
		{
			get { return (string)settings[EnviromentSettingName.NLSOSLang]; }
		}

		/// <summary>
		/// The Password setting.
		/// </summary>
		public string Password
		{
			get { return (string)settings[EnviromentSettingName.Password]; }
			set { Set(EnviromentSettingName.Password, value); }
		}

		/// <summary>
		/// The QOS setting.
		/// </summary>
		public string QOS
		{
			get { return (string)settings[EnviromentSettingName.QOS]; }
		}

		/// <summary>
		/// The QOSLang setting.
		/// </summary>
		public string QOSLang
		{
			get { return (string)settings[EnviromentSettingName.QOSLang]; }
		}

		/// <summary>
		/// The QuestRetryAfter setting.
		/// </summary>
		public string QuestRetryAfter
		{
			get { return (string)settings[EnviromentSettingName.QuestRetryAfter]; }
			set { Set(EnviromentSettingName.QuestRetryAfter, value); }
		}

		/// <summary>
		/// The QuestTemporarilyUnavailable setting.
		/// </summary>
		public string QuestTemporarilyUnavailable
		{
			get { return (string)settings[EnviromentSettingName.QuestTemporarilyUnavailable]; }
			set { Set(EnviromentSettingName.QuestTemporarilyUnavailable, value); }
		}

		/// <summary>
		/// The QuestUnavailableStartTime setting.
		/// </summary>
		public string QuestUnavailableStartTime
		{
			get { return (string)settings[EnviromentSettingName.QuestUnavailableStartTime]; }
			set { Set(EnviromentSettingName.QuestUnavailableStartTime, value); }
		}

		/// <summary>
		/// The RecoveryFlag setting.
		/// </summary>
		public string RecoveryFlag
		{
			get { return (string)settings[EnviromentSettingName.RecoveryFlag]; }
			set { Set(EnviromentSettingName.RecoveryFlag, value); }
		}

		/// <summary>
		/// The SchedulerAbility setting.
		/// </summary>
		public string SchedulerAbility
		{
			get { return (string)settings[EnviromentSettingName.SchedulerAbility]; }
			set { Set(EnviromentSettingName.SchedulerAbility, value); }
		}

		/// <summary>
		/// The SchedulerFrecuency setting.
		/// </summary>
		public string SchedulerFrecuency
		{
			get { return (string)settings[EnviromentSettingName.SchedulerFrecuency]; }
			set { Set(EnviromentSettingName.SchedulerFrecuency, value); }
		}

		/// <summary>
		/// The SchedulerInstalled setting: YES once the schedule was first registered.
		/// </summary>
		public string SchedulerInstalled
		{
			get { return (string)settings[EnviromentSettingName.SchedulerInstalled]; }
			set { Set(EnviromentSettingName.SchedulerInstalled, value); }
		}

		/// <summary>
		/// The SchedulerPath setting: the task scheduler program, relative to the install folder.
		/// </summary>
		public string SchedulerPath
		{
			get { return (string)settings[EnviromentSettingName.SchedulerPath]; }
		}

		/// <summary>
		/// The SchedulerLock setting.
		/// </summary>
		public string SchedulerLock
		{
			get { return (string)settings[EnviromentSettingName.SchedulerLock]; }
		}

		/// <summary>
		/// The SchedulerNotifyOptions setting.
		/// </summary>
		public string SchedulerNotifyOptions
		{
			get { return (string)settings[EnviromentSettingName.SchedulerNotifyOptions]; }
			set { Set(EnviromentSettingName.SchedulerNotifyOptions, value); }
		}

		/// <summary>
		/// The SchedulerRunAt setting.
		/// </summary>
		public string SchedulerRunAt
		{
			get { return (string)settings[EnviromentSettingName.SchedulerRunAt]; }
			set { Set(EnviromentSettingName.SchedulerRunAt, value); }
		}

		/// <summary>
		/// The SchedulerRunOn setting.
		/// </summary>
		public string SchedulerRunOn
		{
			get { return (string)settings[EnviromentSettingName.SchedulerRunOn]; }
			set { Set(EnviromentSettingName.SchedulerRunOn, value); }
		}

		/// <summary>
		/// The SchedulerSearchMode setting.
		/// </summary>
		public string SchedulerSearchMode
		{
			get { return (string)settings[EnviromentSettingName.SchedulerSearchMode]; }
			set { Set(EnviromentSettingName.SchedulerSearchMode, value); }
		}

		/// <summary>
		/// The SelectionServer setting.
		/// </summary>
		public string SelectionServer
		{
			get { return (string)settings[EnviromentSettingName.SelectionServer]; }
			set { Set(EnviromentSettingName.SelectionServer, value); }
		}

		/// <summary>
		/// The UNCMaxAttempts setting.
		/// </summary>
		public string UNCMaxAttempts
		{
			get { return (string)settings[EnviromentSettingName.UNCMaxAttempts]; }
		}

		/// <summary>
		/// The User setting.
		/// </summary>
		public string User
		{
			get { return (string)settings[EnviromentSettingName.User]; }
			set { Set(EnviromentSettingName.User, value); }
		}

		/// <summary>
		/// The Vendor setting.
		/// </summary>
		public string Vendor
		{
			get { return (string)settings[EnviromentSettingName.Vendor]; }
		}
	}
}

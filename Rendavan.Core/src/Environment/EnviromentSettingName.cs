/*
 * Names the environment settings, which comments group into general, logger, scheduler, HTTPS
 * package and HTTPS hello settings, followed by further options and scheduler details. No member
 * has an explicit value, so each member's number is its position counted from 0. Inserting or
 * reordering members changes the numbers of all members after it.
 */
using System;

using Rendavan.Util.Log;

namespace Rendavan.Environment
{
	public enum EnviromentSettingName
	{
		LanguageOverride, 
		LiveFeed, 
		LocalRepositoryBlockSize, 
		RecoveryFlag, 
		ClientLevel, 
		ContactQuest, 
		Disable, 
		HelloClientLevel, 
		QuestTemporarilyUnavailable, 
		QuestRetryAfter, 
		QuestUnavailableStartTime, 
		Domains, 
		SelectionServer,

		// Log setttings.
		LoggerFileName, 
		LoggerLevel, 
		
		//Scheduler settings.
		SchedulerInstalled,
		SchedulerPath,

		// HTTPS package settings.
		HTTPSPackageBlockSize,
		HTTPSPackageRetryLimit,
		HTTPSPackageRetryWaitTime,
		HTTPSPackageServerName,
		HTTPSPackageDomains,

		// HTTPS hello settings.
		HTTPSHelloBlockSize,
		HTTPSHelloRetryLimit,
		HTTPSHelloRetryWaitTime,
		HTTPSHelloServerName, 
		HTTPSHelloDomains,
		
		InvokeStyle, 
		HelpFileName,
		
		MTM,
		NLSOS,
		QOS,
		NLSOSLang,
		NLSOSNLang,
		QOSLang,
		ActiveLanguage,
		Vendor,
		Valid_TimeSpan,
		AryStrLocalRepositories,
		IgnoreRMLicCRCSize,
		IsNetworkShared,
		NetworkShareFolder,
		AskBeforeClosing,
		DisplayInformationScreen,
		DisplayLicenseNotice,
		DisplayLicenseNoticeSU,
		UNCMaxAttempts,

		DebugEnable,
		User,
		Password,
		CSMaxAttempts,

		SchedulerAbility,
		SchedulerLock,
		SchedulerSearchMode,
		SchedulerNotifyOptions,
		SchedulerFrecuency,
		SchedulerRunOn,
		SchedulerRunAt,

		Extras,

		IgnoreLocalLicense
	}
}

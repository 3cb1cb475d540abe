/*
 * Holds the state the GUI screens share for one run: the current screen, per-screen update lists,
 * the installation summary, scheduler settings and display flags. Each display flag is read from
 * EnvironmentManager at construction into a stored copy and a session copy. The session copy can
 * be cleared for this run alone, while the Display... setters write "NO" back to the environment.
 * SchedulerInfo is built lazily from the environment and, when assigned, written back and saved
 * through SchedulerManager.
 */
using System;
using Rendavan.Gui.Util;
using Rendavan.Sdk;
using Rendavan.Beans;
using Rendavan.Util.Log;
using Rendavan.Gui.FlowScreens;
using Rendavan.Environment;
using Rendavan.Commonscheduler;
using Telrevex.Commonscheduler;

namespace Rendavan.Gui 
{
	public class GUIModel {
		private string currentscreen;
		/// <summary>
		/// The session copy starts equal to the stored value and can be switched off for this run
		/// without changing the setting.
		/// </summary>
		private bool sessiondisplayuserinformation;
		private bool displayuserinformation;
		private SystemProperties sysproperties;
		private bool sessiondisplaylicenseonsettings;
		private bool displaylicenseonsettings;
		private bool sessiondisplaylicenseonpicklist;
		private bool displaylicenseonpicklist;
		private Tools.SchedulerLockOption schedulerlock;
		private Update[] picklistupdates;
		private Update[] deferredupdates;
		private Update[] updatestoinstall;
		private Update[] updatestodefer;
		private Update[] historyupdates;
		private Update[] hiddenupdates;
		private SchedulerInfo schedulerinfo;
		private ResultsInfo results;
		private RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Empty means the drive has not been read yet; see LogicalDisk.
		/// </summary>
		private string logicaldisk = String.Empty;
		private int hiddencount = 0;
		private Messages messages;
        /// <summary>
        /// Set only as a side effect of reading SessionDisplayUserInformation, so it stays false
        /// until that getter runs.
        /// </summary>
        private bool promptMTM = false;

       
		public GUIModel(string screen) 
		{
			logger.Fine("Creating GUI Model");
			currentscreen = screen;
			displayuserinformation = Rendavan.Gui.Util.Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayInformationScreen);
			sessiondisplayuserinformation = displayuserinformation;
			displaylicenseonsettings = Rendavan.Gui.Util.Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayLicenseNoticeSU);
			sessiondisplaylicenseonsettings = displaylicenseonsettings;
			displaylicenseonpicklist = Rendavan.Gui.Util.Tools.ParseTrueFalse(EnvironmentManager.Instance.DisplayLicenseNotice);
			sessiondisplaylicenseonpicklist = displaylicenseonpicklist;
			// Read once here, so a later change to the stored lock setting is not seen by this
			// model.
			schedulerlock = RegistrySchedulerLock;
			messages = new Messages();
		}

		private Tools.SchedulerLockOption RegistrySchedulerLock {
			get {
				Tools.SchedulerLockOption option;
				string schedulerLOKey = EnvironmentManager.Instance.SchedulerLock;
				try {
					// Case-sensitive parse: a missing, unknown or wrongly cased value throws and
					// falls back to SHOW, so "show" also ends up as SHOW, but only through the
					// fallback.
					option = (Tools.SchedulerLockOption)Enum.Parse(typeof (Tools.SchedulerLockOption),schedulerLOKey,false);
				}
				catch (Exception xcpt) {
					logger.Fine("Error parsing SchedulerLock, will use default (SHOW)", xcpt);
					option = Tools.SchedulerLockOption.SHOW;
				}
				return option;
			}	
		}

		public string CurrentScreen {
			get { return currentscreen; }
			set { currentscreen = value; }
		}
		
		public Messages Messages {
			get { return messages; }		
		}

		public bool DisplayUserInformation {
			set {
				// The assigned value is ignored: any assignment stores "NO" and hides the popup
				// for the rest of the session.
				EnvironmentManager.Instance.DisplayInformationScreen = "NO";
				sessiondisplayuserinformation = false;
			}
		}

		public bool SessionDisplayUserInformation {//display user information popup
			get {
				// A blank MTM after trimming forces the popup on and sets PromptMTM, whatever the
				// session flag says.
				if (EnvironmentManager.Instance.MTM.Trim() == string.Empty)
                {
                    promptMTM = true;
				    return true;
                }
				else
                {
                    promptMTM = false;
					return sessiondisplayuserinformation;
                }
			}
			set { sessiondisplayuserinformation = value; }
		}

		public SystemProperties SystemProperties {
			get { return sysproperties; }
			set { sysproperties = value; }
		}

		public Tools.SchedulerLockOption SchedulerLock {
			get { return schedulerlock; }
		}

		public bool SessionDisplayLicenseOnSettings {
			get { return sessiondisplaylicenseonsettings; }
			// Any assignment, true or false, sets the session flag to false.
			set { sessiondisplaylicenseonsettings = false; }
		}
		
		public bool DisplayLicenseOnSettings {
			get { return displaylicenseonsettings; }
			set { 
					// Clears both flags and persists "NO", ignoring the assigned value.
					displaylicenseonsettings = false; 
					sessiondisplaylicenseonsettings = false;
					EnvironmentManager.Instance.DisplayLicenseNoticeSU = "NO";
			}
		}
		
		public SchedulerInfo SchedulerInfo {
			get {
				// Built and validated on the first read; later reads return the same object until
				// the setter replaces it.
				if (schedulerinfo == null) {
					EnvironmentManager envman = EnvironmentManager.Instance;
					schedulerinfo = new SchedulerInfo();
					schedulerinfo.EnabledKey = envman.SchedulerAbility;
					schedulerinfo.TypeOfUpdatesKey = envman.SchedulerSearchMode;
					schedulerinfo.FrequencyKey = envman.SchedulerFrecuency;
					schedulerinfo.RunOnKey = envman.SchedulerRunOn;
					schedulerinfo.RunAtKey = envman.SchedulerRunAt;
					schedulerinfo.NotifyOptionsKey = envman.SchedulerNotifyOptions;
					schedulerinfo.Validate();
				}
				return schedulerinfo;
			}
			set
			{
				schedulerinfo = value;
				
				EnvironmentManager envman = EnvironmentManager.Instance;
				envman.SchedulerAbility = value.EnabledKey;
				envman.SchedulerSearchMode = value.TypeOfUpdatesKey;
				envman.SchedulerFrecuency = value.FrequencyKey;
				envman.SchedulerRunOn = value.RunOnKey;
				envman.SchedulerRunAt = value.RunAtKey;
				envman.SchedulerNotifyOptions = value.NotifyOptionsKey;

				try {
					// A SchedulerException is only logged, so the environment and this model keep
					// the new settings even when the save fails.
					SchedulerManager.Instance.Save();
				}
				catch(SchedulerException ex) {
					logger.Severe("Scheduler was unable to save the schedule settings properly.", ex);
				}
			}
		}

		public bool SessionDisplayLicenseOnPickList {
			get { return sessiondisplaylicenseonpicklist; }
			set { sessiondisplaylicenseonpicklist = false; }
		}
		
		public bool DisplayLicenseOnPickList {
			get { return displaylicenseonpicklist; }
			set {
				// Only the session flag and the stored setting change; the getter keeps returning
				// the value read at startup.
				EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
				sessiondisplaylicenseonpicklist = false;
			}
		}

		public Update[] PickListUpdates {
			get { return picklistupdates; }
			set { picklistupdates = value; }
		}

		public string LogicalDisk {
			get {
				if (logicaldisk.Equals(String.Empty)) 					
					logicaldisk = EnvironmentManager.InstallDirectory.Substring(0,2);
				return logicaldisk;
			}
		}

		public Update[] DeferredUpdates {
			get { return deferredupdates; }
			set { deferredupdates = value; }
		}
		
		public Update[] HistoryUpdates {
			get { return historyupdates; }
			set { historyupdates = value; }
		}
		
		public Update[] HiddenUpdates {
			get { return hiddenupdates; }
			set { hiddenupdates = value; }
		}
		
		public Update[] UpdatesToInstall {
			get { return updatestoinstall; }
			set { updatestoinstall = value; }
		}
		
		public Update[] UpdatesToDefer {
			get { return updatestodefer; }
			set { updatestodefer = value; }
		}

		public ResultsInfo InstallationSummary {
			get { return results; }
			set { results = value; }
		}
		
		public int HiddenUpdatesCount {
			get { return hiddencount; }
			set { hiddencount = value; } 		
		}
        /// <summary>
        /// Reflects the most recent read of SessionDisplayUserInformation.
        /// </summary>
        public bool PromptMTM
        {
            get {
                return promptMTM;
            
            }
        }
    }
}

///////////////////////////////////////////////////////////////////////////////
// SchedulerInfo class
// Used for the "Schedule Updates" stuff.
///////////////////////////////////////////////////////////////////////////////

using System;
using Rendavan.Util.Log;

using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Summary description for SchedulerInfo.
	/// </summary>
	public class SchedulerInfo
	{
		/// <summary>
		/// The ordinals are 0, 1 and 2. These are the ints stored in typeofupdates and produced by
		/// Validate.
		/// </summary>
		public enum UpdateTypeEnum
		{
			CRITICAL,RECOMMENDED,ALL
		}
		private enum EnabledEnum
		{
			YES,NO
		}
		private enum FrequencyEnum
		{
			WEEKLY, MONTHLY
		}
		private enum DaysOfWeek
		{
			SUNDAY,MONDAY,TUESDAY,WEDNESDAY,THURSDAY,FRIDAY,SATURDAY
		}
		private enum NotifyOptionsEnum
		{
			DOWNLOADANDINSTALL,NOTIFY,DOWNLOAD
		}
		
		private RendavanLogger logger = RendavanLogger.Instance;
		
		/// <summary>
		/// The string form of each setting. The getters below overwrite it from the int fields, and
		/// Validate parses it back into them.
		/// </summary>
		private string enabledkey, typeofupdateskey, frequencykey, runonkey, runatkey, notificationkey;
		private bool enabled;
		/// <summary>
		/// Each holds an enum ordinal, except runon, which is a day ordinal when weekly and a
		/// zero-based day of the month when monthly, and runat, which is an hour from 0 to 23.
		/// </summary>
		private int typeofupdates, frequency, runon, runat, notification;
		
		public SchedulerInfo()
		{}

		public string EnabledKey{ 
			get{
				// Every key getter overwrites its stored string from the int field. Reading a key
				// therefore discards any string set through the setter and not yet passed through
				// Validate.
				enabledkey = enabled?"YES":"NO";
				return enabledkey;
			}
			set{enabledkey = value;}
			}
		public string TypeOfUpdatesKey{ 
			get{
				// Enum.Parse accepts the digit string, so typeofupdates 1 yields "RECOMMENDED". An
				// undefined number such as 5 comes back as "5".
				typeofupdateskey = System.Enum.Parse(typeof(UpdateTypeEnum),typeofupdates+"",true).ToString();
				return typeofupdateskey;
			}
			set{typeofupdateskey = value;}
		}
		public string FrequencyKey{ 
			get{
				frequencykey = System.Enum.Parse(typeof(FrequencyEnum),frequency+"",true).ToString();
				return frequencykey;
			}
			set{frequencykey = value;}
		}
		public string RunOnKey{ 
			get{
				// The meaning of runon depends on frequency. Weekly 0 gives "SUNDAY", while
				// monthly 0 gives "1", because the day is stored zero-based.
				if (frequency==(int)FrequencyEnum.WEEKLY)
					runonkey = System.Enum.Parse(typeof(DaysOfWeek),runon+"",true).ToString();
				else
					runonkey = (runon+1)+"";
				return runonkey;
			}
			set{runonkey = value;} 
		}
		public string RunAtKey{
			get{
				runatkey=runat+"";
				return runatkey;
			}
			set{runatkey = value;}
		}
		public string NotifyOptionsKey{ 
			get{
				notificationkey = System.Enum.Parse(typeof(NotifyOptionsEnum),notification+"",true).ToString();
				return notificationkey;
			}
			set{notificationkey = value;} 
		}
		public bool Enabled{ get{return enabled;} set{enabled=value;} }
		public int TypeOfUpdates{ get{return typeofupdates;} set{typeofupdates=value;} }
		public int Frequency{ get{return frequency;} set{frequency=value;} }
		public int RunOn{ get{return runon;}	 set{runon=value;} }
		public int RunAt{ get{return runat;}	 set{runat=value;} }
		public int NotifyOptions{ get{return notification;} set{notification=value;} }

		/// <summary>
		/// Converts the key strings into the int fields, the reverse of the key getters, so the
		/// keys must be set first. Each value that fails to parse is logged and replaced or kept as
		/// described for it.
		/// </summary>
		public void Validate()
		{
			try
			{
				// Case is ignored, so "yes" gives true. A null or unmatched key leaves enabled
				// false.
				EnabledEnum e = (EnabledEnum )System.Enum.Parse(typeof(EnabledEnum),enabledkey,true);
				switch (e)
				{
				case EnabledEnum.YES: 
					enabled = true;
					break;
				case EnabledEnum.NO:
					enabled = false;
					break;
				}
			}
			catch(Exception)
			{
				logger.Fine("Error parsing "+enabledkey+" as <EnabledEnum>, will use default (false).");
				enabled=false;
			}

			try
			{
				// On failure the current value is kept. A fresh instance holds 0, which is
				// CRITICAL.
				typeofupdates = (int )System.Enum.Parse(typeof(UpdateTypeEnum),typeofupdateskey,true);
			}
			catch(Exception)
			{
				logger.Fine("Error parsing "+typeofupdateskey+" as <UpdateTypeEnum>, will use default (Critical).");
			}

			try
			{
				// This must be parsed before runon, because the branch below depends on it. On
				// failure the current value is kept, and 0 is WEEKLY.
				frequency = (int) System.Enum.Parse(typeof(FrequencyEnum),frequencykey,true);
			}
			catch (Exception)
			{
				logger.Fine("Error parsing "+frequencykey+" as <FrequencyEnum>, will use default (Weekly).");
			}

			if (frequency==(int)FrequencyEnum.WEEKLY) 
			{
				try
				{
					// Unlike the other parses, this one is case-sensitive, so "monday" fails and
					// falls back to MONDAY, which is 1.
					runon = (int )System.Enum.Parse(typeof(DaysOfWeek),runonkey,false);
				}
				catch (Exception)
				{
					logger.Fine("Error parsing "+runonkey+" as <DaysOfWeek>, will use default (Monday).");
					runon=(int)DaysOfWeek.MONDAY;
				}
			}
			else
			{
				try
				{
					// A day of the month from 1 to 28 is stored as 0 to 27. For example "28"
					// becomes 27, while "31" or "0" are out of range and become 0.
					runon = Int32.Parse(runonkey);
					runon--;
					if (runon<0 || runon>27)
					{
						logger.Fine("Error in range of <RunOn>, will use default (1).");
						runon=0;
					}
				}
				catch (Exception)
				{
					logger.Fine("Error parsing "+runonkey+" as <int>, will use default (1).");
					runon=0;
				}
			}
			
			try
			{
				// The hour must be from 0 to 23. For example "24" or "x" both become 12.
				runat = Int32.Parse(runatkey);
				if (runat<0 || runat>23)
				{
					logger.Fine("Error in range of <RunAt>, will use default (12 PM).");
					runat=12;
				}
			}
			catch (Exception)
			{
				logger.Fine("Error parsing "+runatkey+" as <int>, will use default (12 PM).");
				runat=12;
			}

			try
			{
				// Case is ignored. A failure falls back to NOTIFY, which is 1.
				NotifyOptionsEnum n = (NotifyOptionsEnum )System.Enum.Parse(typeof(NotifyOptionsEnum),notificationkey,true);
				notification = (int) n;
			}
			catch (Exception)
			{	
				logger.Fine("Error parsing "+notificationkey+" as <int>, will use default (Notify).");
				notification=(int)NotifyOptionsEnum.NOTIFY;
			}
		}
		
		public override string ToString()
		{
			// Pairs each int with its stored key string as they stand, without recomputing the
			// keys through the getters.
			return "SchedulerInfo contents: \n"+enabled+" = "+enabledkey+"\n"+typeofupdates+" = "+typeofupdateskey+"\n"+frequency+" = "+frequencykey+"\n"+runon+" = "+runonkey+"\n"+runat+" = "+runatkey+"\n"+notification+" = "+notificationkey;
		}
		
	}
}

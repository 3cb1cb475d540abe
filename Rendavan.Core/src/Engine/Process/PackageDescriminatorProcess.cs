/*
 * Checks the session's requested updates against the updates the database holds as DEFERRED, and
 * does this on a worker thread. A deferred update whose Id is absent from the request, or whose
 * package is at a lower level than the requested one, is set to NOT_SUPPORTED in the database;
 * otherwise the matching request entry is marked DEFERRED. Start waits for the worker. PostProcess
 * marks entries that are declined in the database as DECLINED, appends them to the session
 * response and moves the session to APPLICABILITY. Errors and cancellation reach PostProcess
 * through the exception and ex fields.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;

using Rendavan.Engine.DataBaseExceptions;
using Rendavan.Gur;
using Rendavan.Beans;
using Rendavan.Util.Log;

using Rendavan.Sdk.Event;
using Telrevex.Util.Log;


namespace Rendavan.Engine.Process
{	
	/// <summary>
	/// Summary description for PackageDescriminatorProcess.
	/// </summary>
	public class PackageDescriminatorProcess : AbstractProcess
	{		
		/// <summary>
		/// Result of the worker, read by ChangeStateForPackages; it stays null if the worker fails
		/// before assigning it.
		/// </summary>
		Update[] uds;
		/// <summary>
		/// Set by the worker's catch block or by Cancel; when it is true, PostProcess throws ex
		/// instead of adding results.
		/// </summary>
		bool exception = false;
		Exception ex;

		protected Thread lunchPDP = null;
		/// <summary>
		/// Percent reported by progress. It grows in steps during ManageDeferredPackages and is set
		/// to 100 when the worker succeeds.
		/// </summary>
		private int progressPorcent = 0;
		private static RendavanLogger rendavanLogger = RendavanLogger.Instance;
		private String ProcessName = "PackageDescriminatorProcess";
		private String GROUPPROCESSNAME = "DownloaderGroup";
		public PackageDescriminatorProcess():base(){}

		/// <summary>
		/// Copies the request into an array; an entry that is not an Update becomes null through
		/// the as cast.
		/// </summary>
		private void LaunchPackageDescriminatorProcess()
		{ 
			try
			{
				rendavanLogger.Logger.Log(Level.INFO,"Launching PackageDescriminatorProcess");
				Update[] updates = new Update[session.UpdateRequest.Count];
				for(int j=0;j<session.UpdateRequest.Count;j++)			
					updates[j] = session.UpdateRequest[j] as Update;			

				uds = ManageDeferredPackages(updates);

				progressPorcent = 100;
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("There is an error en the process",e);
				exception = true;
				ex = e;
			}
		}



		private Update[] ManageDeferredPackages(Update[] updates)
		{
			DataBase db = DataBase.Instance;
			
			// The database query runs twice, once to size the array and once to fill it.
			Update[] deferredUpdates = new Update[db.GetUpdateWithStatus(UpdateStatus.DEFERRED).Count];

			int j = 0;
			foreach(Update u in db.GetUpdateWithStatus(UpdateStatus.DEFERRED))
			{
				deferredUpdates[j] = u;
				j++;
			}
			ArrayList pickList = new ArrayList(); // list of updates that are still supported			
			// Progress step: with 3 requested updates adv is 100/4 = 25, added once here and once
			// for each deferred update; with no requested updates it is 100.
			int adv = (updates.Length > 0)?100/(updates.Length + 1) : 100;
			progressPorcent +=adv;
			// pickList holds the request's own Update objects, so setting Status on an entry below
			// also changes the session's request entries.
			for(int k = 0 ; k < updates.Length; k++)
				pickList.Add(updates[k]);
			for(int i = 0; i < deferredUpdates.Length ; i++)
			{				
				if(IsUpdateSupported(deferredUpdates[i], updates))// the update is supported
				{
					rendavanLogger.Logger.Log(Level.INFO,"The update " +deferredUpdates[i].Id + " is still supported");
					// A deferred update at a lower level is retired rather than offered again.
					if(IsUpdateAtLowLevel(deferredUpdates[i], updates))
					{
						try
						{
							// If the update is at lower level change the status to Not Supported						
							rendavanLogger.Logger.Log(Level.WARNING, "The update " +deferredUpdates[i].Id + " is at low level, has a newer version, we will change its status to Not Supported");
							
							db.ChangeStatus(deferredUpdates[i], UpdateStatus.NOT_SUPPORTED);
						}
						catch(UpdateNotFoundException e)
						{
							rendavanLogger.Logger.Log(Level.ERROR, "The update " +deferredUpdates[i].Id + " was not found in the database " + e.Message);
							System.Console.WriteLine(e.StackTrace);
						}
					}
					else
					{
						rendavanLogger.Logger.Log(Level.INFO,"The update " + deferredUpdates[i] + " will be added to the pickList");						
						// Found by a case-insensitive Id match; the request entry, not the
						// database copy, is the one marked DEFERRED.
						int pos = GetPositionInList(deferredUpdates[i], pickList);
						if(pos > -1)
							((Update)pickList[pos]).Status = UpdateStatus.DEFERRED;// the update needs to be returned as "deferred" to the LL
						else
							rendavanLogger.Logger.Log(Level.ERROR,"The update " + deferredUpdates[i].Id + " has not been added to the picklist");
					}
				}
				else // the update is not supported
				{					
					try
					{
						rendavanLogger.Logger.Log(Level.WARNING, "The update " +deferredUpdates[i].Id + " will change its status to Not Supported");						
						db.ChangeStatus(deferredUpdates[i], UpdateStatus.NOT_SUPPORTED);					
					}
					catch(UpdateNotFoundException e)
					{
						rendavanLogger.Logger.Log(Level.ERROR, "The update " +deferredUpdates[i].Id + " was not found in the database " + e.Message);
					}

				}
				progressPorcent +=adv;
			}
			
			Update[] returnUpDates;
			returnUpDates = new Update[pickList.Count];
			int z = 0;
			foreach(Update item in pickList)
			{
				returnUpDates[z] = item;
				z++;
			}
			return returnUpDates;
		}

		/// <summary>
		/// Linear, case-insensitive Id search that stops at the first match.
		/// </summary>
		private bool IsUpdateSupported(Update reviewedUpdate, Update[] updateList)
		{
			bool isSupported = false;
			for (int i = 0 ; i < updateList.Length ; i++)
			{
				if(String.Compare(reviewedUpdate.Id, updateList[i].Id, true, CultureInfo.InvariantCulture) == 0)
				{
					rendavanLogger.Fine("In -> " + updateList[i].Status);
					rendavanLogger.Fine("true will be returned");
					isSupported = true;
					break;
				}
				
			}
			if(!isSupported)
				rendavanLogger.Logger.Log(Level.ERROR, "The update "+reviewedUpdate.Id + " is NOT supported");
			return isSupported;
		}

		/// <summary>
		/// True only when a request entry matches on Id and on package name, both compared
		/// case-insensitively, and LevelVersionParser accepts neither the caret-prefixed version
		/// nor the plain version of the reviewed package against it.
		/// </summary>
		private bool IsUpdateAtLowLevel(Update reviewedUpdate, Update[] updateList)
		{
			bool isLowLevel = false;
			for(int i = 0 ; i < updateList.Length ; i ++)
			{
				if(String.Compare(reviewedUpdate.Id, updateList[i].Id, true, CultureInfo.InvariantCulture) == 0 
					&& String.Compare(reviewedUpdate.Package.Name, updateList[i].Package.Name, true, CultureInfo.InvariantCulture) == 0 // the packages have the same name
					&& !LevelVersionParser.parseVersion("^" +  reviewedUpdate.Package.Version, updateList[i].Package.Version) // it's not compatible
					&& !LevelVersionParser.parseVersion(reviewedUpdate.Package.Version, updateList[i].Package.Version)) // it's not equal
				{					
					rendavanLogger.Logger.Log(Level.ERROR, "The reviewed update "+reviewedUpdate.Id + " is at a LOWER level, the status must be changed to NOT_SUPPORTED");
					isLowLevel = true;
					break;
				}				
			}
			return isLowLevel;
		}	
		
		/// <summary>
		/// Returns the index of the first case-insensitive Id match, or -1 when there is none.
		/// </summary>
		private int GetPositionInList(Update deferredUpdate, ArrayList list)
		{
			int pos = -1;
			for(int i = 0; i < list.Count; i++)
				if(String.Compare(((Update)list[i]).Id, deferredUpdate.Id, true, CultureInfo.InvariantCulture) == 0)
				{
					pos = i;
					break;
				}
			return pos;
		}

		/// <summary>
		/// Returns a copy of uds without entries whose Id equals, case-sensitively, the Id of a
		/// DECLINED database update. Only the first match for each declined update is removed.
		/// </summary>
		private Update[] RemoveDeclinedPackages()
		{
			DataBase db = DataBase.Instance;
			ArrayList updates =  new ArrayList(uds);
			IList declinedPackages = db.GetUpdateWithStatus(UpdateStatus.DECLINED);
			for(int i =0; i < declinedPackages.Count; i++)
			{				
				for(int j=0; j < updates.Count; j++)
					if((declinedPackages[i] as Update).Id.Equals((updates[j] as Update).Id))
					{
						updates.Remove(updates[j]);
						break;
					}
			}
			return updates.ToArray(typeof(Update)) as Update[];	
		}

		/// <summary>
		/// Ids are compared case-sensitively. For each i, later entries with the same Id are
		/// removed; when any such entry was found, entry i itself is removed as well.
		/// </summary>
		private Update[] RemoveDuplicatePackages(Update[] returnUpDates)
		{
			ArrayList updates = new ArrayList(returnUpDates);		           
			bool firstRepeated = false;

			for(int i = 0; i < updates.Count; i++)
			{   
				Console.WriteLine();
				for(int j = i ; j < updates.Count ; j++)
				{					
					if(i != j && (updates[i] as Update).Id.Equals((updates[j] as Update).Id))
					{              
						string id = (updates[j] as Update).Id;
                                            
						rendavanLogger.Severe("Removing duplicate packages: " + i + " and " + j + " has the same Id: (" + id + "), package with number " + j + " will be romoved.");
                        
						updates.Remove(updates[j]);
						firstRepeated = true;
					}
				}             
				
				if(firstRepeated)
				{
					string id = (updates[i] as Update).Id;
                    
					rendavanLogger.Severe("Removing duplicate packages: " + i + ".-" + id + ", package will be romoved, all packages with same Id has been removed.");     
					
					updates.Remove(updates[i]); 
					firstRepeated = false;                                    
				}                
			}	           
			
			return updates.ToArray(typeof(Update)) as Update[];  		
		}

		
		

		public override IEvent progress
		{
			get
			{	CommonProcessEvent commonProcessEvent = new CommonProcessEvent();
				commonProcessEvent.Progress = progressPorcent;
				commonProcessEvent.ProcessName = processName;
				commonProcessEvent.GroupProcessName = GROUPPROCESSNAME;

				return commonProcessEvent;
			}
		}
		/// <summary>
		/// Id of this process
		/// </summary>
		public override String processName
		{
			get
			{
				return ProcessName;
			}
		}
		/// <summary>
		/// Id of the group of process that this this process belongs to.
		/// </summary>
		public override String GroupProcessName
		{
			get
			{
				return GROUPPROCESSNAME;
			}
		}

		/// <summary>
		/// Nothing to prepare here; the worker reads the session request itself once Start runs.
		/// </summary>
		public override void PreProcess()
		{					
		}

		/// <summary>
		/// Blocks the caller, polling every 300 ms, until the worker thread ends. An exception
		/// inside the worker is logged and kept for PostProcess, so Start still returns normally.
		/// </summary>
		public override void Start()
		{
			ThreadStart ts = new ThreadStart(LaunchPackageDescriminatorProcess);		
			lunchPDP = new Thread(ts);
			lunchPDP.Start();
		
			while(lunchPDP.IsAlive)
				Thread.Sleep(300);
		}

		/// <summary>
		/// A cancellation stored by Cancel, or an error of the worker, is raised here, before any
		/// results are added to the response.
		/// </summary>
		public override void PostProcess()
		{			
			if(exception)
				throw ex;

			// Changes uds in place, so the returned array is the worker's own array.
			Update[] returnUpDates = ChangeStateForPackages();

			foreach(Update u in returnUpDates)
				session.UpdateResponse.Add(u);	

			session.SessionState = Session.State.APPLICABILITY;
		}

		/// <summary>
		/// Does not stop the worker. It only makes PostProcess throw UserCancelException instead of
		/// adding results, even when the worker has already finished.
		/// </summary>
		public override void Cancel()
		{			
			rendavanLogger.Logger.Log(Level.INFO,"Canceling Package Descriminator Process");
			exception = true;
			ex = new  UserCancelException();
		}		

		/// <summary>
		/// Marks as DECLINED each uds entry whose Id matches a DECLINED database update, compared
		/// case-insensitively; only the first match for each declined update changes.
		/// </summary>
		private Update[] ChangeStateForPackages()
		{
			DataBase db = DataBase.Instance;
			Update[] updates = uds;
			IList declinedPackages = db.GetUpdateWithStatus(UpdateStatus.DECLINED);
			for(int i =0; i < declinedPackages.Count; i++)
			{				
				for(int j=0; j < updates.Length; j++)
					if(String.Compare((declinedPackages[i] as Update).Id,updates[j].Id,true, CultureInfo.InvariantCulture) == 0)
					{						
						updates[j].Status = UpdateStatus.DECLINED;
						break;
					}
			}
			
			return updates;
		}
	}
}

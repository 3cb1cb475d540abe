namespace Rendavan.Coreq {
    using System;
    using System.Collections;
    using System.IO;

    using Rendavan.Beans;
    using Rendavan.Sdk.Event;
    using Rendavan.Engine;
    using Telrevex.XmlPackageProcessor;

	using Rendavan.Util.Log;
    
    /// <summary>
    /// This Processor detects coreq updates an coorrect the severity order
    /// </summary>
    public class CoreqProcessor : AbstractUpdateProcessor {
        private static RendavanLogger rendavanLog = RendavanLogger.Instance;

        /// <summary>
        /// Progress is reported as currentStep out of this count. Only steps 2, 3 and 5 are ever
        /// set, so progress jumps 0, 40, 60, 100 percent.
        /// </summary>
        private const int numberOfSteps = 5;
        
        /// <summary>
        /// Moves every NOT_STAGED update in the list to PICK_LIST, both in memory and in the
        /// database. A database failure is logged and skipped, so the in-memory status may already
        /// read PICK_LIST while the stored one does not.
        /// </summary>
        private void UpdateDatabaseStatus(System.Collections.ArrayList updatesInPickList) {
            foreach(Update update in (updatesInPickList.ToArray(typeof(Update))) as Update[]) {
                if (update.Status == Rendavan.Beans.UpdateStatus.NOT_STAGED) {
                    try {
                        update.Status = Rendavan.Beans.UpdateStatus.PICK_LIST;
                        DataBase.Instance.ChangeStatus(update, UpdateStatus.PICK_LIST);
                    } catch (System.Exception e) {
                        rendavanLog.Logger.Log(Telrevex.Util.Log.Level.WARNING, "Error changing update status: "+update.Id, e);
                    }
                }
            }
        }

        /// <summary>
        /// Single-update form of the list overload above, with the same NOT_STAGED-only rule and
        /// the same log-and-continue handling of database errors.
        /// </summary>
        private void UpdateDatabaseStatus(Update update) {
            if (update.Status == Rendavan.Beans.UpdateStatus.NOT_STAGED) {
                try {
                    update.Status = Rendavan.Beans.UpdateStatus.PICK_LIST;
                    DataBase.Instance.ChangeStatus(update, UpdateStatus.PICK_LIST);
                } catch (System.Exception e) {
                    rendavanLog.Logger.Log(Telrevex.Util.Log.Level.WARNING, "Error changing update status: "+update.Id, e);
                }
            }
        }
        
        private bool cancel = false;
        private int currentStep = 0;

        public void Cancel() {
            cancel = true;
        }

        public CommonProcessEvent Progress {
            get {
                CommonProcessEvent evt = new CommonProcessEvent();
                // The cast to double keeps the division from truncating. Step 2 of 5 gives
                // 100*2/5.0 = 40.
                evt.Progress = (int)(100*currentStep/(double)numberOfSteps);
				return evt;
            }
        }
        
        /// <summary>
        /// Depth-first walk that fills updatelists in install order, so that coreqs come before the
        /// update that needs them and child updates come after it. visitedUpdates is the visited set.
        /// It is filled before recursing, which keeps cyclic coreq references from looping forever
        /// and stops duplicates from being added.
        /// </summary>
        private void AddUpdateList(Update update, System.Collections.ArrayList updatelists, System.Collections.ArrayList visitedUpdates) {

            // Only add if it has not bee acknowledged befored
			if (visitedUpdates.IndexOf(update) == -1)
			{
				// Only updates that are not installed and whose dependency detection passes are
				// taken. Their coreqs and children are walked only through this branch.
				if(!update.Detector.DetectInstalled && update.Detector.DetectDependence) {
					visitedUpdates.Add(update);	
					//add to DB to remember between sessions...
					//then process coreq updaters and add on dependent order
					UpdateDatabaseStatus(update);
					if (update.Detector.CoreqUpdates != null) {
						for (int i = 0; i < update.Detector.CoreqUpdates.Length; i++) {
							// Coreqs are added before the update itself, which gives them an
							// earlier install position.
							this.AddUpdateList(update.Detector.CoreqUpdates[i], updatelists, visitedUpdates);
						}
					}
					//then at the end add to the list
					updatelists.Add(update);
            
					//process child updates
					Update[] childUpdates = update.Detector.ChildUpdates;
					if (childUpdates!=null) {
						for(int j = 0; j < childUpdates.Length; j++) {
							// Children are appended after their parent.
							this.AddUpdateList(childUpdates[j],updatelists, visitedUpdates);
						}
					}
				}
			}
        }		
        
        /// <summary>
        /// Looks for the coreq updates 
        /// </summary>
        /// <param name="updates">Updates that comes from the Acknowlegders</param>
        /// <returns>Updates that have no relevance to the OOI result. Only used to add the ones that are not into the Pick List with no detector special</returns>
        protected override Update[] ProcessUpdatesImplementation(Update[] updates) {
            //Firts, process the coreqs
            LoadCoreqsProcessor coreqProcessor = new LoadCoreqsProcessor();
            // The coreqs are loaded and reordered first. Every later step works on this reordered
            // array and not on the caller's array.
            updates = coreqProcessor.ProcessUpdates(updates);
            rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, "Beginning Coreq process: Recieved "+updates.Length+"Updates");

            Update[] updatesAdded = null;

            try {
                
                // Cancelling returns null rather than an empty array, so callers have to handle
                // both results.
                if (cancel) return null;

                // The global candidate set is reset to the reordered array before detectors load,
                // presumably so that coreq lookups resolve against these updates.
                Rendavan.Gur.GUR2.CandidateUpdates = updates;

                //Check if the detector is installed
                for(int i = 0; i < updates.Length; i++) {
                    // Every update needs its detector loaded here. Later steps dereference
                    // Detector without checking it for null.
                    updates[i].LoadUpdateDetector();
                }
            
                if (cancel) return null;

                //Check if the coreq is satisfied
                for(int i = 0; i < updates.Length; i++) {
                    if (!updates[i].Detector.DetectInstalled) {
                        // Only updates that are not installed drop the coreqs that are already
                        // installed, so those coreqs never enter the pick list.
                        updates[i].Detector.RemovedInstalledCoreqs();
                    }
                }

                if (cancel) return null;

                currentStep = 2;

                ArrayList updatelistsTemp = new ArrayList();
                ArrayList visitedUpdates = new ArrayList();
            
                for (int i = 0; i < updates.Length; i++) {
                    AddUpdateList(updates[i], updatelistsTemp, visitedUpdates);
                }

                currentStep = 3;
            
                // This is the ordered pick list. An update that fails detection appears in it only
                // if it was reached as a coreq or child of one that passed.
                Update[] returnValue = ((Update[])(updatelistsTemp.ToArray(typeof(Update))));
            
                if (cancel) return null;
            

                //Here the severity overriding
                SeverityCascadeProcessor severityProcessor = new SeverityCascadeProcessor();
                // Changes Package.Severity on the shared Update objects in place. The returned
                // array is not needed.
                severityProcessor.ProcessUpdates(returnValue);

                currentStep = 5;
            
                rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, "Ending Coreq process: Return"+returnValue.Length+"Updates");
                
                updatesAdded = returnValue;
            } catch (Exception e){
                rendavanLog.Logger.Log(Telrevex.Util.Log.Level.WARNING, "Error processing updates",e);
                // Any failure yields an empty list instead of an exception, so callers cannot tell
                // an error from "nothing to install".
                updatesAdded = new Update[0];
            }
            rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, "Ending Coreq process: Return"+updatesAdded.Length+"Updates");

            return updatesAdded;
        }
        
		public static void Main() 
		{
			// Manual test entry point. It reads every .xml file in each session subdirectory as an
			// Update and prints the resulting order.
			string[] directories = Directory.GetDirectories(@"C:\Archivos de programa\ZalneRia\SystemUpdate\session");
			ArrayList updatesList = new ArrayList();
			for (int i = 0; i < directories.Length; i++)
			{
				DirectoryInfo directory = new DirectoryInfo(directories[i]);

				ArrayList files = new ArrayList(directory.GetFiles());
                
				foreach(FileInfo file in files)
				{
					if (file.Extension == ".xml")
					{
						Update update = new Update(directories[i]+"\\"+file);
						update.LocalPath = directories[i];
						update.FileName=file.Name;
					
						updatesList.Add(update);
					}
				}
			}

			CoreqProcessor coreqProcessor = new CoreqProcessor();
			Update[] results = coreqProcessor.ProcessUpdates((updatesList.ToArray(typeof(Update))) as Update[]);
            Console.WriteLine(results);
			foreach(Update update in results) 			{
				Console.WriteLine(update.Package.Name +", "+ update.Title +", "+ update.Id);
			}

            Console.ReadLine();
						
		}
    }
}

namespace Rendavan.Coreq {
       
	using System.Collections;
  
    using Rendavan.Util.Log;
	using Rendavan.Beans;

    /// <summary>
    /// The nly aim of this Processor is to load the coreqs for each update.
    /// </summary>
    public class LoadCoreqsProcessor: AbstractUpdateProcessor {
        private static RendavanLogger rendavanLog = RendavanLogger.Instance;

        protected override Update[] ProcessUpdatesImplementation(Update[] updates) {

            Rendavan.Gur.GUR2.CandidateUpdates = updates;
            
            foreach (Update update in updates) {
                update.LoadUpdateCoreqs();
            }

            // Updates that have coreqs are replaced by the last updates of their coreq chains:
            // those without coreqs or without a detector, or the update that closes a cycle.
            Update[] lasts = GetLastCoreqUpdate(updates, new ArrayList());

            // Rebuilds the list in coreq order, keeping only updates that are present in the
            // original input.
            return OrderByCoreqUpdates(lasts, updates, new ArrayList());
        }
        
        /// <summary>
        /// path holds the updates whose coreqs are being walked, so that a cycle of coreqs ends at
        /// the update met again.
        /// </summary>
        private Update[] GetLastCoreqUpdate(Update[] ups, ArrayList path) {
			ArrayList list = new ArrayList();
			foreach (Update up in ups) {
				if (up.Detector != null && up.Detector.CoreqUpdates != null && path.IndexOf(up) < 0)  {
					path.Add(up);
					list.AddRange(GetLastCoreqUpdate(up.Detector.CoreqUpdates, path));
					path.Remove(up);
				}else{
						list.Add(up);
				}
			}
			return (Update[])list.ToArray(typeof(Update));
        }
        
        /// <summary>
        /// path holds the updates whose children are being ordered, so that a cycle of coreqs ends
        /// at the update met again.
        /// </summary>
        private Update[] OrderByCoreqUpdates(Update[] ups, Update[] updates, ArrayList path) {
            ArrayList list = new ArrayList();

            foreach(Update coreqUp in ups) {

                foreach(Update up in updates)
                {
                    // Equals decides membership. An update is added once, and only if it is among
                    // the input updates.
                    if (up.Equals(coreqUp) && list.IndexOf(coreqUp) < 0){
                        list.Add(coreqUp);
                    }
                }

                if (coreqUp.Detector != null && coreqUp.Detector.ChildUpdates != null && path.IndexOf(coreqUp) < 0) {
                    // The children's ordering is merged in behind the current contents.
                    path.Add(coreqUp);
                    FilterUpdates(list, OrderByCoreqUpdates(coreqUp.Detector.ChildUpdates, updates, path));
                    path.Remove(coreqUp);
                }
            }
			return (Update[])list.ToArray(typeof(Update));
        }

        /// <summary>
        /// Moves each given update to the end of the list, whether it was already present or not.
        /// Later additions therefore override earlier positions.
        /// </summary>
        private void FilterUpdates(ArrayList list, Update[] updates) {
            foreach(Update update in updates) {
                if (list.IndexOf(update) >= 0)
                    list.Remove(update);
                list.Add(update);
            }
        }
        
    }
}

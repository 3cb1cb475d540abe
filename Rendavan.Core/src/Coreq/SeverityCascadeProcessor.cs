using System;

using Rendavan.Util.Log;
using Rendavan.Beans;

namespace Rendavan.Coreq {
    /// <summary>
    /// The aim of this class is to fix the severity order of the coreq elements, it is a recursive
    /// process that change the severity from coreqs and their coreqs and its coreqs...
    /// </summary>
    public class SeverityCascadeProcessor : AbstractUpdateProcessor {
        private static RendavanLogger rendavanLog = RendavanLogger.Instance;
        
        protected override Update[] ProcessUpdatesImplementation(Update[] updates) {
            for(int i=0; i<updates.Length; i++) {
                OverrideCoreqsSeverity(updates[i], updates);
            }
            return updates;
        }

        private void OverrideCoreqsSeverity(Update update, Update[] updates) {
            // Assumes that Detector has already been loaded. A null Detector would throw here.
            Update[] coreqs = update.Detector.CoreqUpdates;
            Update coreqUpdate = null;

            if (coreqs != null) {

                for(int i=0; i<coreqs.Length; i++) {

                    coreqUpdate = coreqs[i];

                    if (coreqUpdate!=null) {
                        
                        // A lower numeric type means higher urgency. A coreq is raised to its
                        // dependent's severity and then cascades further down. The recursion only
                        // runs when the severity actually changes, so it ends once values stop
                        // changing.
                        if (Convert.ToInt32(coreqUpdate.Package.Severity.Type) > Convert.ToInt32(update.Package.Severity.Type)){
                            coreqUpdate.Package.Severity = update.Package.Severity;
                            OverrideCoreqsSeverity(coreqUpdate, updates);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Runs the inherited coreq pipeline on the incoming updates and logs both the list it received and
 * the install order it produced. It also keeps a helper that regroups an install list by each
 * package's reboot type. That helper places no-reboot updates first, then forced-IPL updates, then
 * install-reboot updates, then undefined ones, and keeps the input order inside each group.
 */
using System;
using System.Text;
using System.Collections;
using Rendavan.Util.Log;
using Telrevex.XmlPackageProcessor;
using Rendavan.Beans;

namespace Rendavan.Coreq {
	public class OrderOfInstallProcessor : CoreqProcessor
	{
        private static RendavanLogger rendavanLog = RendavanLogger.Instance;

        protected override Update[] ProcessUpdatesImplementation(Update[] updates){
            rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, "Processing order of install");

            // The base pipeline gives null on cancel, an empty array if processing threw, and
            // otherwise the ordered list with severities cascaded.
            Update[] updatesAdded = base.ProcessUpdatesImplementation(updates);

            rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, "Order of install process ended"); 
            // This logs the caller's array: the base method reassigns only its own parameter, so
            // the coreq expansion does not show up here.
            rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, "Updates received: "+updates.Length+"  "+GetUpdateListAsString(updates));
            // A cancelled run gives null, which is passed on as it is.
            if (updatesAdded == null) return null;
            rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, "Resulted order of install list: "+updatesAdded.Length+" "+GetUpdateListAsString(updatesAdded));
            return updatesAdded;
        }

        /// <summary>
        /// Produces "{\n [name\t-\tversion], \n ... }" with one entry per update; an empty array
        /// gives "{\n}".
        /// </summary>
        private string GetUpdateListAsString(Update[] updates) {
            StringBuilder builder = new StringBuilder();
            builder.Append("{\n");
            for(int i=0; i<updates.Length; i++) {
                builder.Append(" [");
                builder.Append(updates[i].Package.Name);
                builder.Append("\t-\t");
                builder.Append(updates[i].Package.Version);
                builder.Append("], \n");
            }
            builder.Append("}");
            return builder.ToString();
        }
        
        private Update[] OrderListByReboot(Update[] updates) {
            
            ArrayList rebootN = new ArrayList();
            ArrayList rebootI = new ArrayList();
            ArrayList rebootF = new ArrayList();
            ArrayList rebootU = new ArrayList();

            Update[]  orderList = null;

            for(int i=0; i<updates.Length; i++) 
            {

                // An update with no Reboot data is treated like NO and goes into the first group.
                if (updates[i].Package.Reboot != null)                             
                {	
					switch (updates[i].Package.Reboot.Type)
					{
						case RebootType.NO: 
						case RebootType.IPL:
							rebootN.Add(updates[i]);
							break;
						case RebootType.FORCE_IPL:
							rebootF.Add(updates[i]);
							break;
						case RebootType.INSTALL:
							rebootI.Add(updates[i]);
							break;
						case RebootType.UNDEFINED: 
							rebootU.Add(updates[i]);
							break;                        
					}
				}           
                else
                {
                    rebootN.Add(updates[i]);
                }   

            }
            orderList = new Update[rebootN.Count+rebootI.Count+rebootF.Count+rebootU.Count];
            rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, "Ordered list by reboot type : ");
            InsertArrayList(orderList, rebootN , 0);
            InsertArrayList(orderList, rebootF , rebootN.Count );
            InsertArrayList(orderList, rebootI , rebootN.Count + rebootF.Count);
            InsertArrayList(orderList, rebootU , rebootN.Count + rebootF.Count + rebootI.Count);

            return orderList;
        }

        /// <summary>
        /// Copies the list into updates from pos onward, advancing pos once per update, and logs
        /// one line per update in a single FINE message.
        /// </summary>
        private void InsertArrayList(Update[] updates, ArrayList list, int pos) {
			string tlog = "";
			foreach (Update update in list) 
			{
				tlog = tlog + "\n" + "List position " + pos + " Update( id: " + update.Package.Id + " reboot type: " + ((update.Package.Reboot!=null) ? update.Package.Reboot.Type : RebootType.NO)+ ")" ;
                updates[pos++] = update;
            }
            rendavanLog.Logger.Log(Telrevex.Util.Log.Level.FINE, tlog);
        }
    }
}

using System;
using System.Collections;
using System.Globalization;
using Rendavan.Beans;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// This process is used clean up the updates processing.
    /// </summary>
    public class CleanUpProcess : AbstractProcess
    {
		private const string PROCESS_NAME = "CleanUpProcess";

		/// <summary>
		/// This group name differs from the downloader group used by the other processes.
		/// </summary>
		private string	GROUPPROCESSNAME = "HelpCenterGroup";

		/// <summary>
		/// Constructor for CleanUpProcess.
		/// </summary>
		public CleanUpProcess()
		{
		}
  
		/// <summary>
		/// The progress of the process
		/// </summary>
		public override Rendavan.Sdk.Event.IEvent progress
		{
			get
			{
				// Passing down the file name while completing the file.
				Rendavan.Sdk.Event.CommonProcessEvent ev = new Rendavan.Sdk.Event.CommonProcessEvent();
				ev.ProcessName = processName;
				ev.GroupProcessName = GROUPPROCESSNAME;
				return ev;					
			}				
		}
		
		/// <summary>Pre processing method.</summary>
		public override void PreProcess()
		{
			// Nothing to do in PreProcess - NA
		}

		/// <summary>Post processing method.
		/// This method will do the clean up work.</summary>
		public override void PostProcess()
		{
			// 121374 - RENDAVAN TIMEOUT WHILE BUILDING APPLICABLE UPDATE LIST
			session.UpdateResponse = RemoveLowVersionUpdates(session.UpdateRequest);
		}

		/// <summary>Starting method.</summary>
		public override void Start()
		{
			// Nothing to do in Start() - NA
		}

		public override void Cancel()
		{
			// Nothing to do in Cancel() - NA
		}

		/// <summary>
		/// ID for the process.
		/// This will be provided as the ID for the corresponding Group also
		/// </summary>
		public override string processName
		{
			get { return PROCESS_NAME; }
		}

		/// <summary>
		/// Overriden the  GroupProcessName from Abstract Process 
		/// </summary>
		public override string GroupProcessName { get { return GROUPPROCESSNAME; } }

		// 121374 - RENDAVAN TIMEOUT WHILE BUILDING APPLICABLE UPDATE LIST
		private IList RemoveLowVersionUpdates(IList updates)
		{
	
			try
			{
				Hashtable result = new Hashtable();

				int length = updates.Count;

				for(int i = 0;i < length; i++)
				{
					Update tempUpdate = (Update)updates[i];

					if(tempUpdate != null) 
					{
						string paketName = tempUpdate.Package.Name.ToLower();

						if(result.ContainsKey(paketName))
						{
							Update updateInTable = (Update)result[paketName];

							System.Console.WriteLine(updateInTable.Package.Version);

							if(String.Compare(updateInTable.Package.Version,tempUpdate.Package.Version,true,CultureInfo.InvariantCulture) ==0)
							{
								if(tempUpdate.RepositoryType > updateInTable.RepositoryType	)
									result[tempUpdate.Package.Name.ToLower()] = tempUpdate;
							}
							else if(!Rendavan.Gur.LevelVersionParser.parseVersion(tempUpdate.Package.Version + "^",updateInTable.Package.Version))
								result[tempUpdate.Package.Name.ToLower()] = tempUpdate;
						}
						else
						{
							result.Add(paketName,tempUpdate);
						}
					}
				}

				// The output order follows the Hashtable, not the input order.
				object[] valueList = new object[result.Count];
				result.Values.CopyTo(valueList,0);
				return valueList;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.ToString());
			}
			return null;
		}
	}
}

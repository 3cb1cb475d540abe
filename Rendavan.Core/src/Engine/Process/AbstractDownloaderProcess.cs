/*
 * Base for processes in the downloader group. It supplies shared logger and environment handles
 * and fixes the group name. It also turns the session's requested and deferred updates into the
 * list of files to fetch for the current session state.
 */
using System.Collections;
using Rendavan.Beans;
using Rendavan.Util.Log;
using Rendavan.Environment;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// base class for Downloader Process.
	/// This provides the basic property for Downloader
	/// </summary>
	public abstract class AbstractDownloaderProcess:AbstractProcess
	{
		protected static RendavanLogger logger = RendavanLogger.Instance;
		protected static EnvironmentManager em = EnvironmentManager.Instance;
		protected const string GROUP_PROCESS_NAME = "DownloaderGroup";

		protected AbstractDownloaderProcess()
		{
		}

		/// <summary>
		/// Returns an empty list when the session has no update request; deferred updates are added
		/// only when a request exists.
		/// </summary>
		protected IList GetUpdatesList()
		{
			ArrayList updatesList = new ArrayList(25);

			if(session.UpdateRequest!=null)
			{
				ArrayList updates = new ArrayList(session.UpdateRequest);

				if(session.DeferredUpdates != null) updates.AddRange(session.DeferredUpdates);

				logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG,"The current session state is-> "+this.session.SessionState);
				// Each state picks one kind of file from every update, for example installer files
				// during INSTALLATION; any other state is logged and yields no files.
				switch(session.SessionState)
				{
					case Session.State.APPLICABILITY:
						foreach(Update u in updates)
							updatesList.AddRange(u.GetExternalFiles());					
						break;
                
					case Session.State.CANDIDATE:
						foreach(Update u in updates)
							updatesList.AddRange(u.GetXmlDescriptorFile());					
						break;

					case Session.State.INSTALLATION:
						foreach(Update u in updates)
							updatesList.AddRange(u.GetInstallerFiles());					
						break;

					case Session.State.VIEW_LICENSE:
						foreach(Update u in updates)
							updatesList.AddRange(u.GetLicenseFiles());					
						break;

					case Session.State.VIEW_README:
						foreach(Update u in updates)
							updatesList.AddRange(u.GetReadmeFiles());					
						break;
					default:
						logger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Not a valid status was received");
						break;
				}
			}

			updatesList.TrimToSize();
			return updatesList;
		}

		public override string GroupProcessName { get { return GROUP_PROCESS_NAME; } }
	}
}

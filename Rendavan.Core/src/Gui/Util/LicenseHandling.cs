using System;
using System.Collections;

using Rendavan.Beans;
using Rendavan.Environment;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Asks the user to accept the licence of each update about to be installed. A declined
	/// update is left out, and so is every update that needs it as a co-requisite.
	/// </summary>
	public class LicenseHandling
	{
		private Update[] toinstall;
		private Update[] todefer;
		private Update[] all;
		private GUIController controller;
		private Update[] installdetails = new Update[0];
		private Update[] deferdetails = new Update[0];

		/// <summary>
		/// all holds every update of the review, co-requisites included.
		/// </summary>
		public LicenseHandling(Update[] toInstall, Update[] toDefer, Update[] all, GUIController controller)
		{
			this.toinstall = toInstall;
			this.todefer = toDefer;
			this.all = all;
			this.controller = controller;
		}

		/// <summary>
		/// Asks for each licence, then fills InstallDetails and DeferDetails with the updates left,
		/// each once. Updates from a local or preload repository are not asked for when
		/// IgnoreLocalLicense is YES.
		/// </summary>
		public void ProcessUpdates()
		{
			bool ignorelocal = EnvironmentManager.Instance.IgnoreLocalLicense.ToUpper().Equals("YES");
			Hashtable left = new Hashtable();
			foreach (Update u in toinstall)
			{
				if (left.Contains(u.Id))
					continue;
				bool local = u.RepositoryType == RepositoryTypes.LOCAL || u.RepositoryType == RepositoryTypes.PRELOAD;
				if (u.LicenseAvailable && !(ignorelocal && local) && !controller.AskForLicenseAgreement(u))
					left.Add(u.Id, null);
				else
					left.Add(u.Id, u);
			}
			// Leaves out, until nothing changes, every update with a co-requisite left out.
			bool changed = true;
			while (changed)
			{
				changed = false;
				foreach (Update u in all)
					if (u.Detector != null && u.Detector.CoreqUpdates != null && (!left.Contains(u.Id) || left[u.Id] != null))
						foreach (Update coreq in u.Detector.CoreqUpdates)
							if (left.Contains(coreq.Id) && left[coreq.Id] == null)
							{
								left[u.Id] = null;
								changed = true;
								break;
							}
			}
			installdetails = Keep(toinstall, left);
			deferdetails = Keep(todefer, left);
		}

		private static Update[] Keep(Update[] updates, Hashtable left)
		{
			ArrayList kept = new ArrayList();
			Hashtable seen = new Hashtable();
			foreach (Update u in updates)
				if (!seen.Contains(u.Id) && (!left.Contains(u.Id) || left[u.Id] != null))
				{
					seen.Add(u.Id, u);
					kept.Add(u);
				}
			return (Update[])kept.ToArray(typeof(Update));
		}

		/// <summary>
		/// The updates to install, once ProcessUpdates has run.
		/// </summary>
		public Update[] InstallDetails
		{
			get { return installdetails; }
		}

		/// <summary>
		/// The updates to defer, once ProcessUpdates has run.
		/// </summary>
		public Update[] DeferDetails
		{
			get { return deferdetails; }
		}
	}
}

using System;

namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of the installation.
	/// </summary>
	public class InstallProcessEvent : CommonProcessEvent
	{
		private string currentDescriptionInstalling = null;
		private int currentUpdateInstalled = 0;
		private int totalUpdatesToInstall = 0;

		/// <summary>Title of the update being installed.</summary>
		public string CurrentDescriptionInstalling
		{
			get { return currentDescriptionInstalling; }
			set { currentDescriptionInstalling = value; }
		}

		/// <summary>Number of the update being installed, from 1.</summary>
		public int CurrentUpdateInstalled
		{
			get { return currentUpdateInstalled; }
			set { currentUpdateInstalled = value; }
		}

		/// <summary>Number of updates shown in the installation.</summary>
		public int TotalUpdatesToInstall
		{
			get { return totalUpdatesToInstall; }
			set { totalUpdatesToInstall = value; }
		}
	}
}

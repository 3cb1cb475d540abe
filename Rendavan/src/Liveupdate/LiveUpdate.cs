using System;
using Rendavan.Gui;
using Rendavan.Util.Log;

namespace Rendavan.Liveupdate
{
	/// <summary>
	/// The TVT start mode: the interactive session started by another program. It runs the main
	/// window as a manual start does; the start mode tells the engine and the share access that
	/// no user started it.
	/// </summary>
	public class LiveUpdate
	{
		/// <summary>
		/// Runs the session; returns when the main window closes. The arguments are only logged.
		/// </summary>
		public void StartLiveUpdate(string[] args)
		{
			RendavanLogger.Instance.Info("Live update started with " + String.Join(" ", args));
			GUIManager.StartGUI();
		}
	}
}

using System;
using System.Collections;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui;
using Rendavan.Sdk;
using Rendavan.Util.Log;

namespace Rendavan.Liveupdate
{
	/// <summary>
	/// The PACKAGE start mode: searches for updates and offers those whose package ids are given,
	/// hidden and deferred ones included, in the pick list.
	/// </summary>
	public class SpecifyPackage
	{
		/// <summary>
		/// Opens the pick list with the applicable updates named in args, marked as specified;
		/// returns when the window closes.
		/// </summary>
		public void StartSpecifyPackage(string[] args)
		{
			ArrayList specified = new ArrayList();
			foreach (Update u in SuSdk.Instance.GetApplicableUpdates(null, null))
				foreach (string id in args)
					if (String.Compare(u.Id, id, true) == 0)
					{
						u.IsSpecified = true;
						specified.Add(u);
					}
			RendavanLogger.Instance.Info(specified.Count + " of the packages " + String.Join(" ", args) + " apply");
			GUIManager.StartPickListGUI((Update[])specified.ToArray(typeof(Update)));
			Form frame = Rendavan.Gui.Util.ResourceManager.MainFrame as Form;
			if (frame != null && frame.Visible)
				Application.Run(frame);
		}
	}
}

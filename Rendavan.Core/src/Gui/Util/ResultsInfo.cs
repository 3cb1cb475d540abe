///////////////////////////////////////////////////////////////////////////////
// ResultsInfo class
// Use for "formatting"/alternative getters/access to Results information.
///////////////////////////////////////////////////////////////////////////////

using Rendavan.Util.Log;

using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Summary description for ResultsInfo.
	/// </summary>
	public class ResultsInfo
	{
		/// <summary>
		/// Plain counters with no range checks. Tools.ParseResults fills them with counts of
		/// non-hidden packages only.
		/// </summary>
		int installed, failed, deferred, hidden;
        bool reboot;

		public ResultsInfo()
		{
			installed=0;
			failed=0;
			deferred=0;
			hidden=0;
            reboot = false;
		}

		/// <summary>
		/// The arguments run in the order installed, failed, deferred, hidden and reboot, which is
		/// the order Tools.ParseResults passes them.
		/// </summary>
		public ResultsInfo(int i, int f, int d, int h, bool r)
		{
			installed=i;
			failed=f;
			deferred=d;
			hidden=h;
            reboot = r;
		}

		public int InstalledUpdates{ get{return installed;} set{installed = value;}}
		public int FailedUpdates{ get{return failed;} set{failed = value;} }
		public int DeferredUpdates{ get{return deferred;} set{deferred = value;} }
        public int HiddenUpdates { get { return hidden; } set { hidden = value; } }
        public bool RebootNeeded { get { return reboot; } set { reboot = value; } }
	}
}

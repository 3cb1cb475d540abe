///////////////////////////////////////////////////////////////////////////////
// ScreenNames class
// Used for xml navigation.
///////////////////////////////////////////////////////////////////////////////
using System.Windows.Forms;

namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Summary description for ScreenNames.
	/// </summary>
	public class ScreenNames
	{
	//Screen Names:
		public static readonly string WELCOME = "WELCOME_TEXT";
		/// <summary>
		/// These are static readonly fields rather than const, so referencing assemblies read the
		/// values at run time instead of copying them in.
		/// </summary>
		public static readonly string SEARCH_PROGRESS = "SEARCHING_FOR_UPDATES_TEXT";
		public static readonly string USER_INFORMATION = "USER_INFORMATION_TEXT";
		public static readonly string PICK_LIST = "PICK_LIST_TEXT";
		public static readonly string REVIEW_UPDATES = "REVIEW_UPDATES_TEXT";
		public static readonly string INSTALL_PROGRESS = "DOWNLOADING_AND_INSTALLING_TEXT";
		public static readonly string RESULTS = "RESULTS_TEXT";
		public static readonly string UP_TO_DATE = "UP_TO_DATE_TEXT";
		public static readonly string DEFERRED = "INSTALL_DEFERRED_TEXT";
		public static readonly string SCHEDULE_UPDATES = "SCHEDULE_UPDATES_TEXT";
		public static readonly string HISTORY = "HISTORY_TEXT";
		/// <summary>
		/// All twelve values are distinct, so a screen name can serve as a unique lookup key.
		/// </summary>
		public static readonly string HIDDEN = "RESTORE_HIDDEN_TEXT";
	}
}

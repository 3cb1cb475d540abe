namespace Rendavan.Beans
{
	/// <summary>
	/// Update Status.
	/// </summary>
	public enum UpdateStatus
	{
		/// <summary>
		/// Initial state of all the updates before being selected
		/// </summary>
		CANDIDATE,

		/// <summary>
		/// Continued in the last session
		/// </summary>
		PICK_LIST,

		/// <summary>
		/// User selected
		/// </summary>
		TO_INSTALL,

		/// <summary>
		/// Install process for this update is successful
		/// </summary>
		INSTALL_SUCCESSFUL,

		/// <summary>
		/// Install process for this update has failed
		/// </summary>
		INSTALL_FAILED,

		/// <summary>
		/// This update has expired (not an option anymore)
		/// </summary>
		EXPIRED,

		/// <summary>
		/// This update is no longer available for this session (but will be in the future)
		/// </summary>
		DEFERRED,

		/// <summary>
		/// This update is unavailable at this moment due to issues not within
		/// user's control, such as license/maintenance/support expiration etc.
		/// </summary>
		NOT_SUPPORTED,

		/// <summary>
		/// User declined.
		/// </summary>
		DECLINED,

		/// <summary>
		/// Install is in progress.
		/// </summary>
		INSTALL_PENDING,

		/// <summary>
		/// Install has undefined status -- for very special cases only
		/// </summary>
		INSTALL_UNDEFINED,

		/// <summary>
		/// Needs a reboot before it's to be installed again.
		/// </summary>
		INSTALL_AFTER_REBOOT,

		/// <summary>
		/// Install is being paused
		/// </summary>
		INSTALL_PAUSE_CANCEL,

		/// <summary>
		/// Install paused, so defer the update now
		/// </summary>
		INSTALL_PAUSE_CANCEL_DEFERRED,

		/// <summary>
		/// Loaded in this search and not yet in the pick list: the status of a new candidate
		/// </summary>
		NOT_STAGED = CANDIDATE
	}
}

// Stand-in for the exception of the maker's scheduler library (Telrevex.Commonscheduler), written
// from its callers (Gui/GUIModel.cs catches it around SchedulerManager.Save).
using System;

namespace Telrevex.Commonscheduler
{
	/// <summary>
	/// The schedule could not be registered with the task scheduler.
	/// </summary>
	public class SchedulerException : Exception
	{
		public SchedulerException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}

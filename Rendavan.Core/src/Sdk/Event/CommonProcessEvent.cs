using System;

namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of a process: percentage, process name and the group it belongs to.
	/// </summary>
	public class CommonProcessEvent : IEvent
	{
		private int progress = 0;
		private string processName = null;
		private string groupProcessName = null;

		/// <summary>Percentage done.</summary>
		public int Progress
		{
			get { return progress; }
			set { progress = value; }
		}

		/// <summary>Name of the process.</summary>
		public string ProcessName
		{
			get { return processName; }
			set { processName = value; }
		}

		/// <summary>Name of the group of the process.</summary>
		public string GroupProcessName
		{
			get { return groupProcessName; }
			set { groupProcessName = value; }
		}
	}
}

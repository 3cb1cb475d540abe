using System;

namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Interface returning progress information
	/// </summary>
	public interface IEvent
	{
		/// <summary>
		/// Progress information read and written by a process and its observers.
		/// </summary>
		int Progress
		{
			get;set;
		}

		string ProcessName
		{
			get;set;
		}

		string GroupProcessName
		{
			get;set;
		}
	}
}

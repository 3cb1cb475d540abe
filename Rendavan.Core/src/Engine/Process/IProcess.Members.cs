using Rendavan.Sdk.Event;

namespace Rendavan.Engine.Process
{
	public partial interface IProcess
	{
		// accessor to the IEvent used for updating progresses
		IEvent progress{ get; }
		/// <summary>
		/// Name reported with progress events.
		/// </summary>
		string processName { get; }
		Session session{ get; set; }
		string GroupProcessName{ get; }

		void PreProcess();
		void PostProcess();
		void Start();
		void Cancel();
		/// <summary>
		/// bPause true pauses, false resumes.
		/// </summary>
		bool Pause(bool bPause);
	}
}

using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Exception thrown when HelpCenterQuestProcess fails to contact the specified selection server.
	/// </summary>
	public class HelpCenterServiceDisableException: System.Exception
	{
		public HelpCenterServiceDisableException( ):base(){}
		public HelpCenterServiceDisableException(string msg):base(msg){}
		public HelpCenterServiceDisableException(string msg, Exception inner): base(msg, inner){}
	}
}

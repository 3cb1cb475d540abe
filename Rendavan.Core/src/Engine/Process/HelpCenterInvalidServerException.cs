using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Exception thrown when HelpCenterQuestProcess finds that the specified selection server is not an HTTPS server.
	/// </summary>
	public class HelpCenterInvalidServerException: Exception
	{
		public HelpCenterInvalidServerException( ):base(){}
		public HelpCenterInvalidServerException(string msg):base(msg){}
		public HelpCenterInvalidServerException(string msg, Exception inner): base(msg, inner){}
	}
}

using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Exception thrown by a process that the user cancelled.
	/// </summary>
	public class UserCancelException: System.Exception
	{
		public UserCancelException():base(){}
		public UserCancelException(string msg):base(msg){}
	}
}

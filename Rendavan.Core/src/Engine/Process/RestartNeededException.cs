using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Exception thrown when a new client was received and the application must start again.
	/// </summary>
	public class RestartNeededException: System.Exception
	{
		public RestartNeededException():base(){}
		public RestartNeededException(string msg):base(msg){}
	}
}

using System;

namespace Rendavan.Sdk.Exceptions
{
	/// <summary>
	/// Exception thrown when another instance of the engine is running.
	/// </summary>
	public class AnotherInstanceRunningException: System.Exception
	{
		public AnotherInstanceRunningException(string msg):base(msg){}
	}
}

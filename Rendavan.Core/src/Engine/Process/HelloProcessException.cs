using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Exception for a failure of the process that checks for a newer version of the program; the
	/// GUI reports it like the gathering errors.
	/// </summary>
	public class HelloProcessException: System.Exception
	{
		public HelloProcessException( ):base(){}
	}
}

using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Exception for a failure of the interface that maps the gathered system information; the GUI
	/// reports it like the other gathering errors.
	/// </summary>
	public class MappingInterfaceException: System.Exception
	{
		public MappingInterfaceException( ):base(){}
	}
}

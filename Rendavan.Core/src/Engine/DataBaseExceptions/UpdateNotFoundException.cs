using System;

namespace Rendavan.Engine.DataBaseExceptions
{
	/// <summary>
	/// Exception thrown when the database holds no record with the update's id.
	/// </summary>
	public class UpdateNotFoundException: System.Exception
	{
		public UpdateNotFoundException(string msg):base(msg){}
	}
}

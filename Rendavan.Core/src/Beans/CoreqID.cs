using System;

namespace Rendavan.Beans
{
	/// <summary>
	/// A class to get correct matachine type package for requisite package 
	/// </summary>

	[Serializable()]
	public class CoreqID
	{
		/// <summary>
		/// This class has no members.
		/// </summary>
		public CoreqID()
		{
		}
	}
}

/*
 * Exception type for this process namespace that adds no members; each constructor passes its
 * arguments straight to Exception.
 */
using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for PackageContentServerProtocolException.
	/// </summary>
	public class PackageContentServerProtocolException : Exception
	{
		public PackageContentServerProtocolException():base()
		{ }

		public PackageContentServerProtocolException(string msg):base(msg)
		{
 		}
 
		public PackageContentServerProtocolException(string msg, Exception inner):base(msg, inner)
		{
		}
	}
}

/*
 * Two key kinds, str and strArray, numbered 0 and 1.
 */
using System;

using Rendavan.Util.Log;

namespace Rendavan.Environment
{	
	public enum KeyType
	{
		str, strArray
	}
}

/*
 * Registry value kinds with explicit codes; 0 names no member, and UNKNOWN is 1000.
 */
namespace Rendavan.Gur
{
	public enum RegType
	{
		STRING = 1,
		BYTEARRAY = 3,
		INT32= 4,
		STRINGARRAY = 7,
		UNKNOWN = 1000
	}
}

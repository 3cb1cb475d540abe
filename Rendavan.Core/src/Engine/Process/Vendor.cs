/*
 * Vendor values; INVALID is 0, so a default-initialised Vendor is INVALID.
 */
namespace Rendavan.Engine.Process
{
	public enum Vendor
	{
		INVALID,
		EVRITRA,
		THINK
	}
}

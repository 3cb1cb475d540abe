/*
 * Registry levels numbered 1 to 6; InvalidLevel is 1000, and 0 names no member.
 */
namespace Rendavan.Gur
{
	public enum RegistryLevel
	{
		ComputerPolicies = 1,
		UserPolicies = 2,
		DefaultUserPolicies = 3,
		ComputerPreferences = 4,
		UserPreferences = 5,
		DefaultUserPreferences = 6,
		InvalidLevel = 1000
	}
}

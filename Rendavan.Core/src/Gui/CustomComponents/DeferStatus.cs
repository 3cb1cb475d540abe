/*
 * Three defer states; CANNOTDEFFER is 0, the enum's default value.
 */
namespace Rendavan.Gui.CustomComponents
{
	public enum DeferStatus
	{
		CANNOTDEFFER,
		CHECKED,
		UNCHECKED
	}
}

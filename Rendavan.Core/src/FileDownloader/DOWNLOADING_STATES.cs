/*
 * Two download states; IDLE is 0 and so the default value.
 */
namespace Rendavan.FileDownloader
{
	public enum DOWNLOADING_STATES
	{
		IDLE,
		DOWNLOADING
	}
}

/*
 * Installer contract: InstallUpdate runs one install and returns a bool.
 */
namespace Rendavan.GenericPackageInstaller
{
	public interface IUpdateInstaller
	{
		bool InstallUpdate();
	}
}

/*
 * Picks the installer subclass for an update from the install type in its package metadata.
 */
using System;
using Telrevex.XmlPackageProcessor;
namespace Rendavan.GenericPackageInstaller
{
	public class ExtractCommandExecutionExeption:ApplicationException
	{
		public ExtractCommandExecutionExeption():base()
		{
		}
		public ExtractCommandExecutionExeption(string str):base(str)
		{
		}
		public ExtractCommandExecutionExeption(string str, Exception exc):base(str,exc)
		{
		}
	}


	public class GenericPackageInstallerFactory
	{
		
		public GenericPackageInstallerFactory()
		{
		}

		/// <summary>
		/// For example, InstallType.SHELL yields a ShellInstaller. Any type outside COMMAND, SHELL
		/// and INF throws a plain Exception naming the type.
		/// </summary>
		public static GenericPackageInstaller GetInstaller(Rendavan.Beans.Update update)
		{
			InstallType t = update.Package.Install.Type;
			switch (t)
			{
				case InstallType.COMMAND:
					return new CmdInstaller(update);
				case InstallType.SHELL:
					return new ShellInstaller (update);
				case InstallType.INF:
					return new InfInstaller (update);
				default:
					throw new Exception(string.Format( "Intallation {0} type is not supported", t));
			}
		}
	}
}

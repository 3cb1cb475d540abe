using System;
using Microsoft.Win32;
using Rendavan.Service.Common.InterProcessComm;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// SUService's pipe server, running in the test process for the tests of the "SUService"
	/// collection; the tools it starts (RegistryTools.exe, regedit.exe) are in the test folder.
	/// </summary>
	public class ServiceFixture : IDisposable
	{
		public readonly PipeManager Service = new PipeManager();
		public readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

		public ServiceFixture()
		{
			Service.Initialize();
		}

		public void Dispose()
		{
			Service.Stop();
		}

		/// <summary>
		/// Reads a HKLM value in a new application domain: Mono keeps each registry key it has
		/// read, so a domain that read it before does not see another process's writes.
		/// </summary>
		public static object ReadValue(string key, string name)
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			AppDomain domain = AppDomain.CreateDomain("registry", null, setup);
			try
			{
				domain.SetData("key", key);
				domain.SetData("name", name);
				domain.DoCallBack(new CrossAppDomainDelegate(ReadInDomain));
				return domain.GetData("value");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static void ReadInDomain()
		{
			AppDomain domain = AppDomain.CurrentDomain;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey((string) domain.GetData("key")))
				domain.SetData("value", key == null ? null : key.GetValue((string) domain.GetData("name")));
		}
	}

	[CollectionDefinition("SUService")]
	public class ServiceCollection : ICollectionFixture<ServiceFixture>
	{
	}
}

/*
 * Checks how EnvironmentManager reads and writes its settings under HKLM: user values under LOCAL,
 * policy values under POLICY that win over them, and RecoveryFlag under GENERAL, which marks a
 * load that imported defaults and asked for a restart. Each test runs TestInstall.Prepare and then
 * NextStart, which clears the singleton so the next Instance reads the registry anew.
 */
using System.Reflection;
using Microsoft.Win32;
using Rendavan.Environment;
using Xunit;

namespace Rendavan.Tests
{
	/// <summary>
	/// Shares the SUService collection, so xUnit doesn't run these registry-writing tests in
	/// parallel with the engine and window tests.
	/// </summary>
	[Collection("SUService")]
	public class EnvironmentManagerTests
	{
		private const string LOCAL = @"Software\Evritra\System Update\Preferences\UserSettings\General";
		private const string GENERAL = @"Software\Evritra\System Update\Preferences\UCSettings\General";
		private const string POLICY = @"Software\Policies\Evritra\System Update\UserSettings\General";

		/// <summary>
		/// A new EnvironmentManager, as the next start of the program loads it.
		/// </summary>
		private static EnvironmentManager NextStart()
		{
			typeof(EnvironmentManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			return EnvironmentManager.Instance;
		}

		[Fact]
		public void ChangedSettingIsWrittenAndReadByTheNextStart()
		{
			TestInstall.Prepare();
			// The setter writes straight to the registry, and the next start reads the written
			// value.
			NextStart().AskBeforeClosing = "NO";

			Assert.Equal("NO", Registry.LocalMachine.OpenSubKey(LOCAL).GetValue("AskBeforeClosing"));
			Assert.Equal("NO", NextStart().AskBeforeClosing);
		}

		[Fact]
		public void NullSettingIsWrittenEmptyUnderAMissingKey()
		{
			TestInstall.Prepare();
			EnvironmentManager env = NextStart();
			// The key is deleted after the load, and setting null recreates it with an empty
			// string.
			Registry.LocalMachine.DeleteSubKeyTree(LOCAL);
			env.AskBeforeClosing = null;

			Assert.Equal("", Registry.LocalMachine.OpenSubKey(LOCAL).GetValue("AskBeforeClosing"));
		}

		[Fact]
		public void PolicyValueWinsAndIsNotWrittenBack()
		{
			TestInstall.Prepare();
			Registry.LocalMachine.CreateSubKey(POLICY).SetValue("AskBeforeClosing", "NO");
			try
			{
				EnvironmentManager env = NextStart();
				Assert.Equal("NO", env.AskBeforeClosing);
				env.AskBeforeClosing = "MAYBE";

				// LOCAL keeps the YES from Prepare: neither the policy value nor MAYBE reaches it,
				// and the next start still reads the policy's NO.
				Assert.Equal("YES", Registry.LocalMachine.OpenSubKey(LOCAL).GetValue("AskBeforeClosing"));
				Assert.Equal("NO", NextStart().AskBeforeClosing);
			}
			finally
			{
				// The whole policy tree is removed even if an assertion fails, so later tests
				// don't read NO.
				Registry.LocalMachine.DeleteSubKeyTree(@"Software\Policies\Evritra");
			}
		}

		[Fact]
		public void FirstStartImportsTheDefaultsAndGoesOnAfterItsRestart()
		{
			TestInstall.Prepare();
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\Evritra\System Update\Preferences");

			// With no preferences, the first load imports defaults, sets RecoveryFlag to YES and
			// throws for a restart; the next load succeeds and sets the flag back to NO.
			Assert.Throws<EnvManRebootException>(() => NextStart());
			Assert.Equal("YES", ServiceFixture.ReadValue(LOCAL, "AskBeforeClosing"));
			Assert.Equal("YES", Registry.LocalMachine.OpenSubKey(GENERAL).GetValue("RecoveryFlag"));

			Assert.Equal("YES", NextStart().AskBeforeClosing);
			Assert.Equal("NO", Registry.LocalMachine.OpenSubKey(GENERAL).GetValue("RecoveryFlag"));
		}

		[Fact]
		public void StartWithoutLanguageOverrideOrRepositoriesLoadsTheOthers()
		{
			TestInstall.Prepare();
			Registry.LocalMachine.OpenSubKey(@"Software\Evritra\System Update", true).DeleteValue("LanguageOverride");
			RegistryKey local = Registry.LocalMachine.OpenSubKey(LOCAL, true);
			for (int i = 1; i <= 20; i++)
				local.DeleteValue("RepositoryLocation" + i, false);
			local.SetValue("AskBeforeClosing", "NO");

			EnvironmentManager env = NextStart();
			Assert.Null(env.AryStrLocalRepositories);
			Assert.Equal("NO", env.AskBeforeClosing);
		}

		[Fact]
		public void SecondFailedLoadShutsDown()
		{
			TestInstall.Prepare();
			// A flag still at YES marks a load after that restart, so finding a value missing now
			// shuts down instead of asking for another restart.
			Registry.LocalMachine.OpenSubKey(GENERAL, true).SetValue("RecoveryFlag", "YES");
			Registry.LocalMachine.OpenSubKey(LOCAL, true).DeleteValue("AskBeforeClosing");

			Assert.Throws<EnvManShutDownException>(() => NextStart());
		}

		[Fact]
		public void LoggerWritesToTheConfiguredFileInTheInstallFolder()
		{
			string dir = TestInstall.Prepare();
			NextStart();

			Assert.Equal(dir + "Rendavan.log", Rendavan.Util.Log.RendavanLogger.Instance.FileName);
		}
	}
}

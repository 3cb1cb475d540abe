using System.IO;
using System.Reflection;
using Rendavan.Commonscheduler;
using Rendavan.Environment;
using Xunit;

namespace Rendavan.Tests
{
	public class SchedulerTests
	{
		[Fact]
		public void ScheduleTurnedOffRemovesTheRegisteredTask()
		{
			GuiBaseTests.NextStart("");
			EnvironmentManager env = EnvironmentManager.Instance;
			env.SchedulerAbility = "YES";
			env.SchedulerSearchMode = "ALL";
			env.SchedulerFrecuency = "WEEKLY";
			env.SchedulerRunOn = "MONDAY";
			env.SchedulerRunAt = "10";
			env.SchedulerNotifyOptions = "DOWNLOADANDINSTALL";
			// The registered task shows up as a text file named after TASK_NAME in SchedulerTasks
			// under the temp folder.
			string task = Path.Combine(Path.GetTempPath(), "SchedulerTasks", SchedulerManager.TASK_NAME + ".txt");

			SchedulerManager.Instance.Save();
			Assert.True(File.Exists(task));

			// Saving with the ability off must delete the task, not leave it registered.
			env.SchedulerAbility = "NO";
			SchedulerManager.Instance.Save();
			Assert.False(File.Exists(task));
		}
	}
}

/*
 * Runs a Windows service that, on start, creates and initializes a pipe-based channel manager in a
 * shared static field and stops it on shutdown. Main hands one instance to ServiceBase.Run. Errors
 * during start or stop are logged, not rethrown.
 */
namespace Rendavan.Service.Server
{
	using Rendavan.Service.Common.InterProcessComm;
	using System;
	using Rendavan.Service.Common.Util;
	using System.ServiceProcess;

	public class RendavanService : ServiceBase
	{
		private static RendavanService instance = null;
		private ServiceController serviceController1;
		public static IChannelManager PipeManager;

		private RendavanService()
		{
			InitializeComponent();
		}

		// The main entry point for the process
		static void Main()
		{
			ServiceBase[] ServicesToRun = new ServiceBase[] { new RendavanService() };
			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}

		public static RendavanService Instance
		{
			get
			{
				if (instance == null)
				{
					// The first call builds a new instance, separate from the one Main passes to
					// Run.
					instance = new RendavanService();
				}

				return instance;
			}
		}

		public ServiceController RendavanServiceController
		{
			get
			{
				return serviceController1;
			}
		}

		private void InitializeComponent()
		{
			this.serviceController1 = new ServiceController("SUService", ".");
			this.ServiceName = "SUService";
		}

		protected override void OnStart(string[] args)
		{
			try
			{
				PipeManager = new PipeManager();
				PipeManager.Initialize();

				ServiceLogger.Instance.Info("Start service");
			}
			catch (Exception exp)
			{
				ServiceLogger.Instance.Severe("Error on starting service", exp);
			}
		}

		protected override void OnStop()
		{
			try
			{
				// The field stays null if the PipeManager constructor threw during OnStart.
				if (PipeManager != null)
				{
					PipeManager.Stop();
					ServiceLogger.Instance.Info("Stop service");
				}
			}
			catch (Exception exp)
			{
				ServiceLogger.Instance.Severe("Error on stop service", exp);
			}
		}
	}
}

using Rendavan.Sdk.Event;
using Rendavan.Util.Log;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// This abstract class has all the methods that MUST be implemented in each
	/// of the sub classes which are related to abstraction. This class provides a
	/// skeleton implementation of the IProcess interface, to implement
	/// the IProcess interface, you need to extend this class.
	/// </summary>
	public abstract class AbstractProcess : IProcess
	{
		private Session			processSession = null;
		private RendavanLogger		rendavanLogger = null;

		/// <summary>Constructor.</summary>
		public AbstractProcess()
		{
		}

		/// <summary>Pause/Resume the process.</summary>
		/// <param name="bPause">Pause/Resume.</param>
		/// <returns>Return status.</returns>
		public virtual bool Pause(bool bPause)
		{
			// The default does not support pausing and always reports false; subclasses override
			// it to support pause or resume.
			return false;
		}

		/// <summary>Prepare the process before execute it.</summary>
		public abstract void PreProcess();

		/// <summary>Do some processing after the execution of the process.</summary>
		public abstract void PostProcess();

		/// <summary>Start the process. This method is a blocking method.</summary>
		public abstract void Start();

		/// <summary>Stop the process.</summary>
		public abstract void Cancel();

		/// <summary>Getter and setter for Logger</summary>
		public RendavanLogger Logger
		{
			// Both the logger and the session start as null and must be set by whoever runs the
			// process before a subclass uses them.
			get { return rendavanLogger;}
			set { rendavanLogger = value; }
		}

		/// <summary>Get the progress of the process.
		/// This return an IEvent, so that any process can have its on 
		/// type of an event(child of IEvent) - Having its specific data</summary>
		/// <value>The progress as IEvent</value>
		public abstract IEvent progress{get;}

		/// <summary>Getter and setter for session</summary>
		public Session session
		{
			get { return processSession; }
			set { processSession = value; }
		}

		/// <summary>
		/// All the System Process should have a unique process ID
		/// This will be published in corresponding GroupProcess
		/// </summary>
		public abstract string processName{get;}

		/// <summary>
		/// GroupProcess ID
		/// </summary>
		public abstract string GroupProcessName{get;}
	}
}

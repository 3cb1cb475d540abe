/*
 * Asks a remote selection server over HTTPS for the help-center package descriptors matching this
 * machine and turns them into download updates on the session. PreProcess enforces a stored
 * retry-after window left by an earlier service-unavailable answer and loads connection values
 * into static fields. Start runs the query on one thread and a gathering step on another, waiting
 * only for the query thread. Errors raised on the worker thread cannot reach the caller directly,
 * so they are recorded in gex with exFlag set and PostProcess rethrows them; Cancel aborts both
 * threads and records a UserCancelException the same way.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Globalization;

using Telrevex.ConnectionSettings;
using Telrevex.Helpcenter.Quest;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.FileDownloader;
using Telrevex.Util.Log;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Sdk.Event;

using Rendavan.Util.Log;
using Rendavan.ConnectionSettings;
using Rendavan.Egather;


namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for HelpCenterProcess.
	/// </summary>
	public class HelpCenterQuestProcess : AbstractProcess
	{
		private string ProcessName = "HelpCenterQuestProcess";
		private string GROUPPROCESSNAME = "HelpCenterGroup";
		private RendavanLogger rendavanLogger = RendavanLogger.Instance;
		/// <summary>
		/// These static connection values are shared by every instance and are refreshed by
		/// SetValues on each PreProcess.
		/// </summary>
		private static string url = "";
		private static string mtm;
		private Telrevex.ConnectionSettings.ConnectionSettingsBean connection;
		private static string os;
		private static string oslanguage;
		private static string clientLevel;
		private static string[] certificates;
		private Telrevex.Helpcenter.Quest.QuestResponse quest = new Telrevex.Helpcenter.Quest.QuestResponse();
		/// <summary>
		/// No trailing backslash here, because the paths appended in SetUpdates begin with one.
		/// </summary>
		private static string sessionTemp = EnvironmentManager.InstallDirectory + @"session\temp";
		private Rendavan.Beans.Update[] updates;
		public static string EVRITRA_HELP_CENTER = "Evritra Help Center";
		private static EnvironmentManager environment = EnvironmentManager.Instance;
		protected System.Threading.Thread launchHCP = null;
		protected System.Threading.Thread egathr = null;
		private EgatherParser parser;
		/// <summary>
		/// gex and exFlag carry a failure from a worker thread, SetValues or SetUpdates to the next
		/// check in PreProcess or PostProcess, which throws gex.
		/// </summary>
		private System.Exception gex=null;
		private bool exFlag=false;
		private int indexRep = -1;
		private int totalReps = -1;
		#region Constructors
		public HelpCenterQuestProcess(): base(){}
		private searchingFolderDelegate sfolderDelegate = null;
		/// <summary>
		/// nIndex and nTotal only fill the status text that PreProcess sends through the delegate.
		/// </summary>
		public HelpCenterQuestProcess(int nIndex, int nTotal,searchingFolderDelegate sfDelegate ):base()
		{
	 
			indexRep=nIndex;
			totalReps=nTotal;
			sfolderDelegate=sfDelegate;
		}


		public override void PreProcess()
		{
			// With index 2 and total 3 the delegate receives the help-center label followed by (2
			// of 3).
			if(sfolderDelegate!=null)
				sfolderDelegate(string.Format("{0} ({1} of {2})",EVRITRA_HELP_CENTER,indexRep,totalReps));

			// Any value other than exactly YES disables the service and makes PreProcess throw
			// HelpCenterServiceDisableException.
			if (environment.ContactQuest.Equals("YES"))
			{
				//Quest Unavailable
				//Check QuestUnavailableStartTime
				if(!environment.QuestTemporarilyUnavailable.Equals("NO"))
				{
					// The window ends QuestRetryAfter seconds after the stored UTC start: a start
					// of 10:00:00, a retry of 3600 and a current UTC time of 10:15:30 leave
					// 0:44:30, so the exception carries Time 2670 and Start is never reached.
					DateTime unavailable = System.Convert.ToDateTime(environment.QuestUnavailableStartTime);
					DateTime now = DateTime.UtcNow;
					double RetryAfter = System.Convert.ToDouble(environment.QuestRetryAfter);

					unavailable = unavailable.AddSeconds(RetryAfter);
					
					if(now.CompareTo(unavailable) < 0)
					{
						TimeSpan span = unavailable.Subtract(now);
						int hours = span.Hours;
						int minutes = span.Minutes;
						string sMinutes = (minutes<10)?"0"+minutes:minutes.ToString();
						int seconds = span.Seconds;
						string sSeconds = (seconds<10)?"0"+seconds:seconds.ToString();
						
						rendavanLogger.Info("\n\nServiceUnavailableException\nRetry After: " + hours + ":" + sMinutes + ":" + sSeconds);
						
						ServiceUnavailableException ex = new ServiceUnavailableException();
						ex.Time = hours * 3600 + minutes * 60 + seconds;
						
						throw ex;
					}
					else //Expired, clear environment
					{
						// Once the window has passed, the stored values are reset so later runs
						// skip this check until the server reports unavailability again.
						environment.QuestRetryAfter = "0";
						environment.QuestUnavailableStartTime = "0";
						environment.QuestTemporarilyUnavailable = "NO";
					}
				}

				// SetValues records a non-HTTPS selection server in gex instead of throwing, so
				// the flag is checked here to stop before any request is made.
				SetValues();
				if (this.exFlag)
					throw gex;
				
				quest.Logger = RendavanLogger.Instance.Logger;
		   
			}
			else
			{
				throw new HelpCenterServiceDisableException("Quest has been disable.");
			}
		}
		#endregion

		#region AbstractProcess abstract methods implementation
		/// <summary>
		/// The gathering thread is started and left running; only the query thread is polled every
		/// 300 ms, so Start returns once the descriptor work ends, and any error it met waits in
		/// gex for PostProcess.
		/// </summary>
		public override void Start()
		{
			//Launching Egathr
			ThreadStart egatherThreadStart = new ThreadStart(LaunchEgather);
			egathr = new Thread(egatherThreadStart);
			egathr.Start();

			//Launching HelpCenter Process
			ThreadStart hcpThreadStart = new ThreadStart(LaunchHelpCenterProcess);
			launchHCP = new Thread(hcpThreadStart);
			launchHCP.Start();

			while (launchHCP.IsAlive)
				Thread.Sleep(300);

		}

		/// <summary>
		/// Thread.Abort interrupts both workers wherever they are, which also ends the polling loop
		/// in Start; the recorded UserCancelException then makes PostProcess throw instead of
		/// marking the session as candidate.
		/// </summary>
		public override void Cancel()
		{
			this.rendavanLogger.Info("Begin threads aborting, because of a cancel command at HelpCenterQuestProcess");
			if (launchHCP!=null)
				launchHCP.Abort();
			if (egathr != null)
				egathr.Abort();
			this.rendavanLogger.Info("Threads aborted, because of a cancel command at HelpCenterQuestProcess");
			
			this.gex = new UserCancelException();
			exFlag=true;

		}
		#endregion

		#region AbstractProcess virtual methods implementation
		/// <summary>
		/// Success is signalled only by moving the session to the CANDIDATE state; a recorded
		/// failure is thrown instead.
		/// </summary>
		public override void PostProcess()
		{
			if (exFlag)
				throw gex;
			session.SessionState = Session.State.CANDIDATE;
		}

		public override IEvent progress 
		{
			get
			{
				CommonProcessEvent evnt = new CommonProcessEvent();
				evnt.Progress = quest.Progress;
				evnt.ProcessName = processName;
				evnt.GroupProcessName = GROUPPROCESSNAME;
				return evnt;
			}
		}

		public override string processName
		{
			get
			{
				return ProcessName;
			}
		}

		public override string GroupProcessName 
		{
			get
			{
				return GROUPPROCESSNAME;
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Runs on the query thread: fetches the response, reads the descriptors and replaces
		/// session.UpdateResponse with a new list, adding updates only when SetUpdates recorded no
		/// error. Because this thread cannot throw to the caller, every exception ends in gex.
		/// </summary>
		private void LaunchHelpCenterProcess()
		{
			try
			{
				rendavanLogger.Logger.Log (LoggingLevel.PROCESS, "Launching HelpCenter");
				GetQuestResponse(url);
				SortedList descriptors = quest.GetDescriptors();

				session.UpdateResponse = new ArrayList();

				Console.WriteLine("Descriptor List contain " + descriptors.Count + " elements.");

				// With no descriptors the session keeps an empty list and the run still succeeds.
				if(descriptors.Count != 0)
				{
					this.SetUpdates(descriptors);
				
					if(!exFlag)
					{
						foreach (Rendavan.Beans.Update u in this.updates)
						{
							session.UpdateResponse.Add(u);
						}
					}
				}

				//All done.
			}
			catch (Exception ex)
			{
				rendavanLogger.Severe("An error ocurred while contacting the help center", ex);
				// An error already recorded by GetQuestResponse keeps the exception it recorded.
				if (!exFlag)
				{
					this.gex = ex;
					exFlag = true;
				}
			}
		}

		private void LaunchEgather()
		{
			rendavanLogger.Logger.Log(LoggingLevel.PROCESS, "Launching Egather");
			this.parser = EgatherManager.Egather ;
		}

		/// <summary>
		/// Copies environment values into the static fields used by GetQuestResponse. The server
		/// URL is uppercased with a fixed en-US culture so the HTTPS prefix test does not depend on
		/// the current culture; a failed test is only recorded, and the connection is still looked
		/// up.
		/// </summary>
		private void SetValues()
		{
			os = environment.QOS;
			oslanguage = environment.QOSLang;
			clientLevel = environment.ClientLevel;
			url = environment.SelectionServer;
			string uUrl =  url.ToUpper(new CultureInfo("en-US", false));
			if(!uUrl.StartsWith("HTTPS"))
			{
				rendavanLogger.Severe("The Selection Server is not a \"Https\" server.");
				exFlag=true;
				this.gex=new HelpCenterInvalidServerException("The Selection Server is not a \"Https\" server.");
			}
			connection = new Rendavan.ConnectionSettings.ConnectionSettings().GetConnectionForURL(url);
			certificates = environment.Domains;
			mtm = environment.MTM;
		}

		/// <summary>
		/// Runs the query against currentUrl and writes the response to session\QuestResponse.xml.
		/// Redirects recurse with the new URL, one call per redirect, and exceptions thrown inside
		/// the inner catch, including those of the retried request, are handled by the outer catch
		/// clauses.
		/// </summary>
		private void GetQuestResponse(string currentUrl)
		{
			string responseFileName = EnvironmentManager.InstallDirectory + @"session\QuestResponse.xml";

			try
			{
				try
				{
					quest.RunQuest(currentUrl, mtm, os, oslanguage, clientLevel, connection, responseFileName, certificates);
				}
				catch (ReturnCodeException e)
				{
					//Check for 77 error code (MTM too long)
					if (e.Code == 77 )
					{
						// Return code 77 is retried once with the MTM cut to seven characters, and
						// only when it is longer than seven and the vendor resolves to a known
						// value; a ten-character MTM is resent as its first seven characters.
						if(mtm.Length>7  && SystemVendor!= Vendor.INVALID)
						{
							rendavanLogger.Severe("An invalid MTM length was found: " +
								mtm.Length +
								" characters for " + mtm +
								". A request is going to be sent to Quest again stripping the MTM t0 7 characters");

							rendavanLogger.Severe("Stripped MTM to send: "+ mtm.Substring(0,7));
							quest.RunQuest(currentUrl, mtm.Substring(0,7), os, oslanguage, clientLevel, connection, responseFileName, certificates);
						}			
						else
						{
							rendavanLogger.Severe("Quest returned a 77 error code meaning the MTM is too long, but actually the MTM is just "+
								mtm.Length +
								", otherwise the vendor is INVALID");
							throw e;
						}
					}

					else
					{
						throw e;
					}
				}

				rendavanLogger.Logger.Log(LoggingLevel.PROCESS, "Geting updates list");
			}
			catch (MovedPermanentlyException pEx)
			{
				// A permanent move is saved both in the environment and in the default.reg file,
				// so later runs start at the new server.
				environment.SelectionServer = pEx.Url;

				rendavanLogger.Logger.Log(LoggingLevel.PROCESS, "\n\nMovedPermanentlyException\nURL:{0}\n" + pEx.Url);
				//This is an important situation. Change default.reg file to the new selection server.
				string file = EnvironmentManager.InstallDirectory + @"default\default.reg";
				string path = @"HKLM\SOFTWARE\Evritra\System Update\Preferences\UCSettings\Connection";
				string variable = "SelectionServer";
				environment.RegFileEditor(file, path, variable, environment.SelectionServer);

				GetQuestResponse(pEx.Url);
			}
			catch (MovedTemporarilyException tEx)
			{
				rendavanLogger.Logger.Log(LoggingLevel.PROCESS, "\n\nMovedTemporarilyException\nURL:{0}\n" + tEx.Url);
				// A temporary move is followed for this request only, and the configured server
				// stays unchanged.
				GetQuestResponse(tEx.Url);
			}
			catch (ServiceUnavailableException SUEx)
			{
				//Save values
				environment.QuestRetryAfter = SUEx.Time.ToString();
				// The date and time are stored, which PreProcess later reads back as the start of
				// the back-off window.
				environment.QuestUnavailableStartTime = System.DateTime.UtcNow.ToString("s");
				environment.QuestTemporarilyUnavailable = "YES";
				rendavanLogger.Info("QuestUnavailableStartTime: " + environment.QuestUnavailableStartTime);

				// Time is in seconds: 3725 gives 1 hour, 2 minutes and 5 seconds, logged as
				// 1:02:05.
				int hours = SUEx.Time / 60 / 60;
				int minutes = SUEx.Time / 60 % 60;
				string sMinutes = (minutes<10)?"0"+minutes:minutes.ToString();
				int seconds = SUEx.Time % 60 ;
				string sSeconds = (seconds<10)?"0"+seconds:seconds.ToString();
				
				rendavanLogger.Info("\n\nServiceUnavailableException\nRetry After: " + hours + ":" + sMinutes + ":" + sSeconds);
				
				this.gex = SUEx;
				exFlag = true;
				// The exception is recorded before rethrowing because LaunchHelpCenterProcess
				// keeps an already recorded error instead of overwriting it.
				throw;
			}
			catch (Exception ex)
			{
				// The replacement goes only into gex and throw; still rethrows the original, but
				// with exFlag now set the caller keeps gex, so PostProcess reports
				// HelpCenterServiceDisableException.
				if(ex is ConnectException)
					ex = new HelpCenterServiceDisableException();

				rendavanLogger.Logger.Log(LoggingLevel.PROCESS, ex.GetType() + "\n" +  ex.Message + "\n" + ex.StackTrace, ex);
				this.gex = ex;
				this.exFlag = true;
				throw ;
			}
		}

		/// <summary>
		/// Requires an HTTPS package server; otherwise the error is only recorded, updates stays
		/// unset and LaunchHelpCenterProcess adds nothing. Descriptors are taken in the
		/// SortedList's key order.
		/// </summary>
		private void SetUpdates(SortedList list)
		{
			string packageServerName = environment.HTTPSPackageServerName;
			string ppUrl =  packageServerName.ToUpper(new CultureInfo("en-US", false));
			if(!ppUrl.StartsWith("HTTPS"))
			{
				rendavanLogger.Severe("The Package Content Server protocol is not a \"Https\" server.");
				exFlag=true;
				this.gex=new PackageContentServerProtocolException("The Package Content Server protocol is not a \"Https\" server.");
			}
			else
			{
				this.updates = new Rendavan.Beans.Update[list.Count];
				Descriptor descriptor = new Descriptor();

				for (int r = 0; r < list.Count; r++)
				{
					descriptor = (Descriptor)list.GetByIndex(r);

					string[] folder = descriptor.Url.Split(new char[]{'/'});
					int fLength =  folder.Length;

					UriBuilder uriBuilder = new UriBuilder(descriptor.Url);
					string path = uriBuilder.Path.Replace("/", @"\");

					updates[r] = new Rendavan.Beans.Update();
					updates[r].LocalPath = sessionTemp + path.Substring(0,path.LastIndexOf(@"\") + 1);
					updates[r].FileName = descriptor.FileName;
			
					// When both sides carry a slash, Substring(1, lastSlash) drops the path's
					// leading slash yet still ends on the last one, so /pkgs/abc/abc.xml with last
					// slash at 9 gives pkgs/abc/ and no double slash appears.
					if(packageServerName.EndsWith("/") && uriBuilder.Path.StartsWith("/"))
						updates[r].ServerURL = packageServerName + uriBuilder.Path.Substring(1, uriBuilder.Path.LastIndexOf(@"/"));
					else
						updates[r].ServerURL = packageServerName + uriBuilder.Path.Substring(0, uriBuilder.Path.LastIndexOf(@"/") + 1);

					updates[r].XMLFileSize = descriptor.Size;
					updates[r].RepositoryLocation=packageServerName;
					rendavanLogger.Info(r + ".- " + updates[r].FileName + "Path: " + updates[r].LocalPath);
				}

				quest.ShowDescriptors();
			}

		}
		#endregion
	
		#region Private Methods

		/// <summary>
		/// Resolves the vendor as EVRITRA or THINK.
		/// INVALID if is undefined.
		/// </summary>
		private Vendor SystemVendor
		{
			// Maps the environment's vendor string case-sensitively to the enum and logs a warning
			// on every read; GetQuestResponse reads it only on the return-code 77 path.
			get
			{			
				Vendor vendor = Vendor.INVALID;
				switch (Rendavan.Environment.EnvironmentManager.Instance.Vendor)
				{
					case "EVRITRA":
						vendor = Vendor.EVRITRA;
						break;

					case "THINK":
						vendor = Vendor.THINK;
						break;

					default:
						vendor = Vendor.INVALID;
						break;
				}

				rendavanLogger.Warning("The vendor was resolved to " + vendor );

				return vendor;
			}
		}

		/// <summary>
		/// Runs the phases in their required order.
		/// </summary>
		public static void Main()
		{
			HelpCenterQuestProcess p = new HelpCenterQuestProcess();
			
			p.PreProcess();
			p.Start();
			p.PostProcess();

		}
		#endregion
	}
}

/*
 * Keeps one billboard per step and shows the current step's billboard on a shared control, loading
 * the step billboards from the live feed in the background. The constructor fills only the DEFAULT
 * slot and starts a thread that fetches the feed while it holds the static lock lc. Reading
 * CurrentBillboard for a step whose slot is empty returns the default and starts a LoadStep
 * thread. LoadStep waits on lc, so it runs after the feed fetch; it then downloads the step image,
 * fills the slot and pushes the result to the control.
 */
using System;
using System.Threading;
using System.Drawing;
using System.IO;

using Rendavan.Environment;
using Rendavan.FileDownloader;
using Rendavan.Util.Log;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Billboard
{
	public delegate void AfterClickExit();

	/// <summary>
	/// The ordinals index the bills array, with DEFAULT at 0 and DOWNLOADING at 3, so the members
	/// must match its four slots.
	/// </summary>
	public enum BillBoardStep
	{
		DEFAULT,
		REGISTERING,
		SEARCHING,
		DOWNLOADING
	}

	public class BillboardManager
	{
		private BillBoardStep step				= BillBoardStep.DEFAULT;
		/// <summary>
		/// The step the caller asked for; it is kept even when the registration billboard overrides
		/// step, so that it can be restored later.
		/// </summary>
		private BillBoardStep tobestep			= BillBoardStep.DEFAULT;
		private static BillboardManager instance;
		private EnvironmentManager em;
		private BillboardLiveFeed lv;
		private BillboardControl bc;

		Billboard[] bills;

		public BillboardControl BillboardControl
		{
			get 
			{
				if (bc == null)
					bc = new BillboardControl();

				return bc;
			}
		}

		public static BillboardManager Instance
		{
			get
			{
				if (instance == null)
					instance = new BillboardManager();
				return instance;
			}
		}

		public BillboardManager()
		{
			em = EnvironmentManager.Instance;

			bills = new Billboard[]{new DefaultBillboard(),
									   null,
									   null,
									   null};
			
			lock(lc)
			{
				lv = new BillboardLiveFeed();
			}

			new Thread(new ThreadStart(this.LoadLiveFeed)).Start();
		}
		private static object lc = new object();
		/// <summary>
		/// Ends with a separator so that a step name can be appended as the file name of the
		/// downloaded image.
		/// </summary>
		private static string billboardPath = 
							Path.Combine(Path.Combine(EnvironmentManager.InstallDirectory, "session"), "billboard") + Path.DirectorySeparatorChar;

		public void LoadLiveFeed()
		{
			lock(lc)
			{
				lv.GetLiveFeed();
			}
		}
		
		public void LoadStep()
		{
			// Reads the step field when the thread runs, which may not be the step that was
			// current when the thread started.
			switch(step)
			{
				case BillBoardStep.REGISTERING:
					lock(lc)
					{
						string remoteUrl = lv.GetRemoteImage(step);
						if(remoteUrl != null)
						{
							bool isFin = false;
							GeneralDownloader.Download(remoteUrl, 
							   billboardPath + "REGISTERING", out isFin);

							if(isFin)
							{
								Image image = null;
								try
								{
									// Registration uses its own billboard type and gets no URL,
									// unlike the other steps.
									RegistrationBillboard rb = new RegistrationBillboard();
									rb.BillboardImage = image = Image.FromFile(billboardPath + "REGISTERING");
									bills[(int)BillBoardStep.REGISTERING] = rb;
									// CurrentBillboard now finds the filled slot, if step has not
									// changed since this thread started.
									BillboardControl.SetBillboard(CurrentBillboard);
								}
								catch(Exception e)
								{
									RendavanLogger.Instance.Warning("BillBoard - error setting in" +
										step.ToString() + ":\n" + e.Message);
									// Releases the loaded image so that its file can be downloaded
									// again, and clears the slot so a later CurrentBillboard call
									// retries loading this step.
									if(image != null)
										image.Dispose();
									bills[(int)BillBoardStep.REGISTERING] = null;
								}
							}
						}
					}
					break;
				case BillBoardStep.SEARCHING:
					lock(lc)
					{
						string remoteUrl = lv.GetRemoteImage(step);
						if(remoteUrl != null)
						{
							bool isFin = false;
							GeneralDownloader.Download(remoteUrl, 
								billboardPath + "SEARCHING", out isFin);

							if(isFin)
							{
								Image image = null;
								try
								{
									Billboard b = new Billboard();
									b.BillboardImage = image = Image.FromFile(billboardPath + "SEARCHING");
									b.URL = lv.GetUrlCmd(BillBoardStep.SEARCHING);
									bills[(int)BillBoardStep.SEARCHING] = b;
									BillboardControl.SetBillboard(CurrentBillboard);
								}
								catch(Exception e)
								{
									RendavanLogger.Instance.Warning("BillBoard - error setting in" +
										step.ToString() + ":\n" + e.Message);
									if(image != null)
										image.Dispose();
									bills[(int)BillBoardStep.SEARCHING] = null;
								}
							}
						}
					}
					break;
				case BillBoardStep.DOWNLOADING:
					lock(lc)
					{
						string remoteUrl = lv.GetRemoteImage(step);
						if(remoteUrl != null)
						{
							bool isFin = false;
							GeneralDownloader.Download(remoteUrl, 
								billboardPath + "DOWNLOADING", out isFin);

							if(isFin)
							{
								Image image = null;
								try
								{
									Billboard b = new Billboard();
									b.BillboardImage = image = Image.FromFile(billboardPath + "DOWNLOADING");
									b.URL = lv.GetUrlCmd(BillBoardStep.DOWNLOADING);
									bills[(int)BillBoardStep.DOWNLOADING] = b;
									BillboardControl.SetBillboard(CurrentBillboard);
								}
								catch(Exception e)
								{
									RendavanLogger.Instance.Warning("BillBoard - error setting in" +
										step.ToString() + ":\n" + e.Message);
									if(image != null)
										image.Dispose();
									bills[(int)BillBoardStep.DOWNLOADING] = null;
								}
							}
						}
					}
					break;
				default: break;
			}
		}

		public Billboard CurrentBillboard
		{
			get 
			{
				lock(bills)
				{	
					// Each read that finds the slot empty starts another LoadStep thread; these
					// threads run one at a time on lc, and each one downloads again.
					if(bills[(int)Step] == null)
					{
						new Thread(new ThreadStart(this.LoadStep)).Start();
						return bills[(int)BillBoardStep.DEFAULT];
					}
					else
						return bills[(int)Step];
				}
			}
		}

		public BillBoardStep TobeStep
		{
			get{ return tobestep; }
			set{ tobestep = value; }
		}

		public BillBoardStep Step
		{
			get{ return step; }
			set
			{
				// Example: with the environment's RegistrationBillboard flag set, setting
				// SEARCHING stores SEARCHING in tobestep but shows REGISTERING; the refresh below
				// may start a LoadStep thread.
				tobestep = value;
				if(em.RegistrationBillboard)
					step = BillBoardStep.REGISTERING;
				else
					step = value;
				BillboardControl.SetBillboard(CurrentBillboard);
			}
		}
	}
}

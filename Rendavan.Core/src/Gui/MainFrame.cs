namespace Rendavan.Gui
{
	using Rendavan.Gui.CustomComponents;
	
	using Rendavan.Gui.FlowScreens;
	
	using Rendavan.Gui.Util;
	
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	
	using Rendavan.Util.Log;
	
	/// <summary>
	/// Main window of the application.
	/// </summary>
	public class MainFrame : Form
	{
		private bool bIsFirstShow = false;
		
		private MenuItem helpitem;
		
		private NavigationPanel navigationpanel;
		
		private Panel helppanel;
		
		private Panel helpline;
		
		private Splitter splitter;
		
		private MenuItem aboutitem;
		
		private Panel actionpanel;
		
		private Control currentcontrol = null;
		
		private MenuItem contexthelpitem;
		
		private ContextMenu helpmenu;

		private NavigationItem help;
		
		private Masthead masthead;

		private About about;
		
		private GUIController controller;
		
		private PickList picklist;
		
		private ReviewUpdates reviewupdates;
		
		private RendavanLogger logger = RendavanLogger.Instance;
		
		/// <summary>
		/// Indicates whether the last action was an installation with
		/// default selection of the updates (no deferred updates selected)
		/// </summary>
		private bool installnormal = true;


		/// <summary>
		/// True if user opted to pause an action before
		/// </summary>
		private bool pauseAndResumeMode = false;

		/// <summary>
		/// True once the user agreed to close and the application is exiting.
		/// </summary>
		private bool exiting = false;
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		public MainFrame()
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
			
			this.AdjustComponent();
		}
		
		/// <summary>
		/// Initializes the custom layout of the MainFrame
		/// </summary>
		private void InitializeComponent()
		{
			masthead = new Rendavan.Gui.CustomComponents.Masthead();
			this.help = new Rendavan.Gui.CustomComponents.NavigationItem();
			this.helpmenu = new System.Windows.Forms.ContextMenu();
			this.helpitem = new System.Windows.Forms.MenuItem();
			this.contexthelpitem = new System.Windows.Forms.MenuItem();
			this.aboutitem = new System.Windows.Forms.MenuItem();
			this.actionpanel = new System.Windows.Forms.Panel();
			this.splitter = new System.Windows.Forms.Splitter();
			this.helpline = new System.Windows.Forms.Panel();
			this.helppanel = new System.Windows.Forms.Panel();
			this.navigationpanel = new Rendavan.Gui.CustomComponents.NavigationPanel();
			this.helppanel.SuspendLayout();
			this.SuspendLayout();
			//
			// masthead
			//
			this.masthead.Dock = System.Windows.Forms.DockStyle.Top;
			this.masthead.Location = new System.Drawing.Point(0, 0);
			this.masthead.Name = "masthead";
			this.masthead.Size = new System.Drawing.Size(712, 39);
			this.masthead.TabIndex = 0;
			this.masthead.Text = "Get New Updates";
			//
			// help
			//
			this.help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.help.BackColor = System.Drawing.SystemColors.Window;
			this.help.Cursor = System.Windows.Forms.Cursors.Hand;
			this.help.CursorType = System.Windows.Forms.Cursors.Hand;
			this.help.Location = new System.Drawing.Point(640, 0);
			this.help.Name = "help";
			this.help.Size = new System.Drawing.Size(67, 30);
			this.help.TabIndex = 0;
			//
			// helpmenu
			//
			this.helpmenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.helpitem,
																					  this.contexthelpitem,
																					  this.aboutitem});
			//
			// helpitem
			//
			this.helpitem.Index = 0;
			this.helpitem.Text = "Help Topics";
			//
			// contexthelpitem
			//
			this.contexthelpitem.Index = 1;
			this.contexthelpitem.Text = "Context Help";
			//
			// aboutitem
			//
			this.aboutitem.Index = 2;
			this.aboutitem.Text = "About";
			//
			// actionpanel
			//
			this.actionpanel.BackColor = System.Drawing.SystemColors.Window;
			this.actionpanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.actionpanel.Location = new System.Drawing.Point(209, 70);
			this.actionpanel.Name = "actionpanel";
			this.actionpanel.Size = new System.Drawing.Size(503, 396);
			this.actionpanel.TabIndex = 4;
			//
			// splitter
			//
			this.splitter.BackColor = System.Drawing.SystemColors.ControlText;
			this.splitter.Location = new System.Drawing.Point(205, 70);
			this.splitter.MinSize = 205;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(4, 396);
			this.splitter.TabIndex = 3;
			this.splitter.TabStop = false;
			//
			// helpline
			//
			this.helpline.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.helpline.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.helpline.Location = new System.Drawing.Point(0, 30);
			this.helpline.Name = "helpline";
			this.helpline.Size = new System.Drawing.Size(712, 1);
			this.helpline.TabIndex = 1;
			//
			// helppanel
			//
			this.helppanel.BackColor = System.Drawing.SystemColors.Window;
			this.helppanel.Controls.Add(this.helpline);
			this.helppanel.Controls.Add(this.help);
			this.helppanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.helppanel.Location = new System.Drawing.Point(0, 39);
			this.helppanel.Name = "helppanel";
			this.helppanel.Size = new System.Drawing.Size(712, 31);
			this.helppanel.TabIndex = 1;
			//
			// navigationpanel
			//
			this.navigationpanel.BackColor = System.Drawing.SystemColors.Window;
			this.navigationpanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.navigationpanel.Location = new System.Drawing.Point(0, 70);
			this.navigationpanel.Name = "navigationpanel";
			this.navigationpanel.Size = new System.Drawing.Size(205, 396);
			this.navigationpanel.TabIndex = 2;
			this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ClientSize = new System.Drawing.Size(712, 466);
			this.Controls.Add(this.actionpanel);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.navigationpanel);
			this.Controls.Add(this.helppanel);
			this.Controls.Add(this.masthead);
			this.MinimumSize = new System.Drawing.Size(720, 500);
			this.Name = "MainFrame";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ZalneRia System Update";
			this.helppanel.ResumeLayout(false);
			this.Load += new System.EventHandler(this.MainFrame_Load);
			this.Activated += new System.EventHandler(this.MainFrame_Activated);
			this.ResumeLayout(false);
		}

		
		/// <summary>
		/// Adjust the visual components
		/// </summary>
		private void AdjustComponent()
		{
			this.logger.Fine("Adjusting MainFrame...");

			//Loads NLS strings
			this.SetNLSTexts();
			
			//Sets the icon
			this.Icon = Rendavan.Gui.Util.ResourceManager.Icon;
			
			//Sets the image of the help icon
			this.help.SelectedImage = Rendavan.Gui.CustomComponents.NavigationItem.ItemImage.HELP;
			this.help.Click += new EventHandler(this.PopUpContextMenu);

			//Redirect Help Button click to Help Topics on default
			this.helpitem.Click += new EventHandler(this.ShowHelp);
			
			this.contexthelpitem.Click += new EventHandler(this.ShowContextHelp);
			
			this.aboutitem.Click += new EventHandler(this.ShowAbout);
			
			// The help button is sized to fit its text, placed 10 px from the right edge and 3 px
			// from the top, and the help panel height is set to the text height plus 6.
			System.Drawing.Size linesize = Tools.GetLineSize(this.help);
			this.help.Size= linesize;
			
			this.help.Location = new Point(this.helppanel.Width - 10 - linesize.Width, 3);
			
			this.helppanel.Size = new System.Drawing.Size(helppanel.Size.Width, linesize.Height + 6);

			//Allows to manage key events from the Form
			this.KeyPreview = true;
						
			//Splitter's action is disabled on purpose
			this.splitter.Enabled = false;
			
			//Changes the borderstyle of the MainFrame			
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			
			//Get the right size for 96 and 120
			Graphics g = this.CreateGraphics();
			// Below 120 DPI (for example 96) the window is 850x560, otherwise 900x600; this Size
			// overrides the designer ClientSize of 712x466.
			if (g.DpiX < 120)
				this.Size = new Size(850,560);
			else
				this.Size = new Size(900,600);
			g.Dispose();
		}
		
		/// <summary>
		/// Gets and Sets the strings of the form in a defined language
		/// </summary>
		private void SetNLSTexts()
		{
			this.logger.Fine("Loading required NLS strings for MainFrame...");

			//Sets the title
			this.Text = Rendavan.Gui.Util.ResourceManager.ProductName;
		
			//Sets the text to Help button
			this.help.Text = Rendavan.Gui.Util.ResourceManager.GetString("HELP_TEXT");
			
			//Sets the helpitem to Help
			this.helpitem.Text = Rendavan.Gui.Util.ResourceManager.GetString("HELP_TOPICS_TEXT");

			//Sets the contexthelpitem to Context Help
			this.contexthelpitem.Text = Rendavan.Gui.Util.ResourceManager.GetString("CONTEXT_HELP_TEXT");

			//Sets the aboutitem to About
			this.aboutitem.Text = Rendavan.Gui.Util.ResourceManager.GetString("ABOUT_TEXT");
		}
		
		/// <summary>
		/// Shows the help context menu below the help button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void PopUpContextMenu(object sender, EventArgs args)
		{
			this.logger.Fine("Popping help context menu...");
			// The menu opens at (5,5) relative to the help button, so it overlaps the button's
			// top-left corner.
			this.helpmenu.Show(this.help, new Point(5, 5));
		}
		
		/// <summary>
		/// Shows the help contents
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void ShowHelp(object sender, EventArgs args)
		{
			this.logger.Info("Help will be displayed.");
            Rendavan.Gui.Util.HelpManager.ShowHelp();
		}
		
		/// <summary>
		/// Shows the contextual help
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void ShowContextHelp(object sender, EventArgs args)
		{
			this.logger.Info("Context Help will be displayed.");
            // Needs SetController to have run first, because this.controller is dereferenced here.
            Rendavan.Gui.Util.HelpManager.ShowHelp(this.controller.Model.CurrentScreen);
		}
		
		/// <summary>
		/// Shows the about
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void ShowAbout(object sender, EventArgs args)
		{
			this.logger.Info("About screen will be displayed.");
			this.GetAbout().ShowDialog();
			//Repaints the help button
			this.help.Invalidate();
		}
		
		/// <summary>
		/// Returns the About box, creating it on first use
		/// </summary>
		/// <returns></returns>
		private Rendavan.Gui.FlowScreens.About GetAbout()
		{
			// Created on first use and then reused for every later About request.
			if (about == null)
				about = new Rendavan.Gui.FlowScreens.About();
			return about;
		}

		/// <summary>
		/// Sets a flag that the next time the MainFrame is shown the user really
		/// wants to continue with the action that got interrupted before.
		/// </summary>
		public void SetPauseAndResumeMode()
		{
			this.pauseAndResumeMode = true;
		}
		

		/// <summary>
		/// Sets the given screen and attaches the delegates to each of the component
		/// raisable events to act as response to their actions
		///  
		/// Screen names are constants defined in ScreenNames class.
		/// These are the screens:
		/// 
		/// WELCOME
		/// SEARCH_PROGRESS
		/// PICK_LIST
		/// REVIEW_UPDATES
		/// INSTALL_PROGRESS
		/// UP_TO_DATE
		/// RESULTS
		/// SCHEDULE_UPDATES
		/// HISTORY
		/// DEFERRED
		/// HIDDEN
		/// </summary>
		/// <param name="screen">Name of the screen to load.</param>
		/// <param name="eh">Set of delegates to attach.</param>
		public void SetScreen(string screen, EventHandler[] eh)
		{
			//Gets the title of the screen from NLS file
			this.masthead.Text = ResourceManager.GetString(screen);
			
			if (screen.Equals(ScreenNames.WELCOME))
			{
				this.logger.Info("Loading Welcome screen on Action pane.");

				//Sets the Welcome screen and attaches delegate actions
				SetActionPanel(new Welcome(controller.Model.SchedulerLock), eh);
				
				//Disables Scheduler in case there is a scheduler clash		
				this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Welcome;
			}
			else if (screen.Equals(ScreenNames.SEARCH_PROGRESS))
			{				
				this.logger.Info("Loading Search screen on Action pane.");
				
				//Sets the SearchProgress screen
				SearchProgress sp = new SearchProgress();
				
				//Sets the current progressthread to show the progress of the search event
				sp.ProgressThread = this.controller.ProgressThread;
				
				//Attaches delegate actions
				SetActionPanel(sp, eh);
				
				//Starts the progress bar
				sp.Start();				
				
				//Disables Schedule and Welcome options
				this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Searching;
			}
			else if (screen.Equals(ScreenNames.PICK_LIST))
			{
				// Reaching the Pick List with nothing shown yet means the frame opened straight
				// onto it, so the navigation is locked as during a search.
				if (this.currentcontrol == null)
					//Disables Schedule in case there is a scheduler clash		
					this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Searching;
				
				// Coming from anywhere except the Review screen builds a fresh list from the
				// search results; coming back from Review rebuilds it from the Review screen's own
				// details, so earlier choices are kept.
				if ( !(this.currentcontrol is ReviewUpdates) )
				{
					this.logger.Info("Loading Pick List screen on Action pane.");
					
				//Sets the list of updates showed after a search
				this.picklist = new PickList(this.controller.PickListUpdates, this.controller.UpdateEvents, PickList.PickListMode.NORMAL);
				}
				else if ( this.reviewupdates.Mode.Equals(PickList.PickListMode.DEFER) )
				{
					this.logger.Info("Loading Defer screen on Action pane.");
					
					//Sets the list of updates after an empty defer search
					this.picklist = new PickList(this.reviewupdates.AllUpdateDetails, this.controller.UpdateEvents, PickList.PickListMode.DEFER);
				
					//Changes the masthead text, because it would show the wrong "PickListText"
					this.masthead.Text = ResourceManager.GetString(ScreenNames.DEFERRED);
					// Keeps context help (F1) on the Deferred topic and not the Pick List topic.
					this.controller.Model.CurrentScreen = ScreenNames.DEFERRED;

				}
				else
				{
					this.logger.Info("Loading Pick List screen on Action pane.");
					
					//Sets the list of updates after a Review Screen (back)
					this.picklist = new PickList(this.reviewupdates.AllUpdateDetails, this.controller.UpdateEvents, PickList.PickListMode.NORMAL);
				}
				
				//Attaches delegate actions
				SetActionPanel(this.picklist, eh);
			}
			else if (screen.Equals(ScreenNames.REVIEW_UPDATES))
			{
				this.logger.Info("Loading Review screen on Action pane.");
				
				//Sets the review screen to display the updates chosen on the PickList before installing				
				this.reviewupdates = new ReviewUpdates(this.picklist.CriticalDetails, this.picklist.RecommendedDetails, this.picklist.OptionalDetails, this.picklist.ExtraDetails, this.picklist.Mode);
				
				//Attaches delegate actions
				SetActionPanel(this.reviewupdates, eh);	
			}
			else if ( screen.Equals(ScreenNames.INSTALL_PROGRESS) )
			{
				this.logger.Info("Loading Install screen on Action pane.");
				
				//Defaults to defer
				PickList.PickListMode mode = PickList.PickListMode.DEFER;

				//Pause and continue downloading of the installation
				if ( this.pauseAndResumeMode )
				{
					mode = PickList.PickListMode.NORMAL;
					// Cleared right away so the resume mode applies to a single install only.
					this.pauseAndResumeMode = false;
					
					//Disables Schedule in case there is a scheduler clash		
					this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Searching;

				}
				
				//Set the previously selected updates
				if ( this.reviewupdates != null )
					mode = this.reviewupdates.Mode;
				
				//Sets the progress bar screen for installations
				InstallProgress ip = new InstallProgress(mode);
				
				// The progress thread has to be set before Start, or the screen has nothing to
				// report.
				ip.ProgressThread = this.controller.ProgressThread;
				//Attaches delegate actions
				SetActionPanel(ip, eh);
						
				//Starts the progress
				ip.Start();
				
				//Sets the type of installation
				if ( mode.Equals(PickList.PickListMode.NORMAL) )
					this.installnormal = true;
				else
					this.installnormal = false;
			}
			else if ( screen.Equals(ScreenNames.UP_TO_DATE) )
			{
				this.logger.Info("Loading Up2Date screen on Action pane.");
				
				SetActionPanel(new UpToDate(), eh);
								
				//Enables all components					
				this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Summary;

			}
			else if ( screen.Equals(ScreenNames.RESULTS) )
			{
				// One Results screen covers both cases; only the log text and the navigation state
				// depend on installnormal.
				SetActionPanel(new Results(this.controller.Model.InstallationSummary), eh);

				if ( this.installnormal )
				{
					this.logger.Info("Loading Results screen on Action pane.");
				
					//Enables all options in case the search doesnt return any result					
					this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Summary;
				}
				else
				{
					this.logger.Info("Loading Defer Results screen on Action pane.");

					this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.DeferredSummary;
				}
			}
			else if ( screen.Equals(ScreenNames.SCHEDULE_UPDATES) )
			{
				this.logger.Info("Loading Scheduler screen on Action pane.");
				
				//Loads the component to manage the schedule event
				SetActionPanel(new ScheduleUpdates(this.controller.Model.SchedulerInfo), eh);
				
				//Fixes the navigationpane to show the permanent options (scheduler options)
				this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Scheduler;
			}
			else if ( screen.Equals(ScreenNames.HISTORY) )
			{
				//Sets the empty screen in case there are no history packages
				if ( this.controller.Model.HistoryUpdates.Length == 0 )
				{
					this.logger.Info("Loading History (none) screen on Action pane.");
					
					SetActionPanel(new EmptyPanel(ResourceManager.GetString("HISTORY_NO_PACKAGES_TEXT")), eh);
				}
				else
				{
					this.logger.Info("Loading History screen on Action pane.");

					// Empty history gets a placeholder panel and not an empty History list.
					SetActionPanel(new Rendavan.Gui.FlowScreens.History(this.controller.Model.HistoryUpdates), eh);
				}
				
				
				//Fixes the navigationpane to show the permanent options (Installation History options)
				this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.History;
				
				// Fix to add focus on a non Null object
				this.help.Focus();
			
			}
			else if ( screen.Equals(ScreenNames.DEFERRED) )
			{
				if ( this.controller.Model.DeferredUpdates.Length == 0 )
				{
					this.logger.Info("Loading Defer (none) screen on Action pane.");
					
					SetActionPanel(new EmptyPanel(ResourceManager.GetString("INSTALL_DEFERRED_NO_PACKAGES_TEXT")), eh);
				
					//Changes the panel's behavior when there are NOT any deferred updates, by disabling the update button
					this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.NoneDeferred;
					
					// Fix to add focus on a non Null object
					this.help.Focus();
					
				}
				else
				{
					this.logger.Info("Loading Defer screen on Action pane.");
					
					// Returning from the Review screen reuses the existing DEFER Pick List and
					// re-adds it without handlers, because handlers attached a second time would
					// fire twice.
					if ( !(this.currentcontrol is ReviewUpdates))
					{
						//Sets the list of updates of a defer search					
						this.picklist = new PickList(this.controller.Model.DeferredUpdates, this.controller.UpdateEvents, PickList.PickListMode.DEFER);
						SetActionPanel(this.picklist, eh);
					}
					else
						//It is not a new SetActionPanel, because of the PickListMode is DEFERRED
						SetActionPanel(this.picklist);
					
					//Changes the panel's behavior when there are deferred updates
					this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Deferred;
				}

			}
			else if ( screen.Equals(ScreenNames.HIDDEN) )
			{
				if ( this.controller.Model.HiddenUpdates.Length == 0 )
				{
					this.logger.Info("Loading Hidden (none) screen on Action pane.");
					
					SetActionPanel(new EmptyPanel(ResourceManager.GetString("RESTORE_HIDDEN_NO_PACKAGES_TEXT")), eh);
				
					//Changes the panel's behavior when there are NOT any hidden updates
					this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Hidden;
					
					// Fix to add focus on a non Null object
					this.help.Focus();
				}
				else
				{
					this.logger.Info("Loading Hidden screen on Action pane.");

					SetActionPanel(new HiddenUpdates(this.controller.Model.HiddenUpdates, this.controller.UpdateEvents), eh);
				
					//Changes the panel's behavior when there are hidden updates
					this.navigationpanel.DisableItems = NavigationPanel.DisableOptions.Hidden;
				}
				
			}
		}

		/// <summary>
		/// WARNING! Only to be used to reset the display with an already used ActionPanel
		/// </summary>
		/// <param name="uc">User Control to show in ActionPanel</param>
		private void SetActionPanel(Control uc)
		{
			// Overload without handlers: it only swaps the shown control. It is used only to show
			// again a control whose handlers are still attached.
			this.logger.Fine("Adding " + uc.ToString() + " to Action Pane");

			this.actionpanel.SuspendLayout();
		
			//Removes the current user control from the actionpanel
			if ( this.currentcontrol != null )
				this.actionpanel.Controls.Remove(this.currentcontrol);
			
			//Adds the newly created controlpane to the actionpanel
			this.actionpanel.Controls.Add(uc);

			//Sets the current control to display
			this.currentcontrol = uc;
			
			//Sets the behavior of the components of the new usercontrol
			uc.Dock = DockStyle.Fill;
			uc.Location = new Point(0, 0);
			uc.Size = actionpanel.Size;
			uc.TabIndex = 0;

			this.actionpanel.ResumeLayout(false);
			
			((FocusScreen) uc).SetFocusScreen();
		}
		
		/// <summary>
		/// See SetActionPanel(Control uc)
		/// </summary>
		private void SetActionPanel(Control uc, EventHandler[] eh)
		{
			// Layout and focus come first; handlers are attached afterwards.
			SetActionPanel(uc);
			
			((FocusScreen) uc).SetActions(eh);
		}

		/// <summary>
		/// Sets the controller, that manages all the GUI
		/// </summary>
		public void SetController(GUIController c)
		{
			this.controller = c;
			
			//Hooks the events of the navigationPanel
			this.navigationpanel.SetActions(this.controller.NavigationEvents);

			//Indicates to the navigationPanel in which customer scenario we are
			this.navigationpanel.ShowOptions(this.controller.Model.SchedulerLock);
		}

		/// <summary>
		/// Sets focus again on the shown screen. Failures are logged and ignored, for example when
		/// no screen is shown yet (null) or the control is not a FocusScreen.
		/// </summary>
		public void SetFocusOnShowingScreen()
		{
			try
			{
				((FocusScreen)this.currentcontrol).SetFocusScreen();
			}
			catch(Exception)
			{
				logger.Finest("Error trying to set the focus on the current screen. No problem.");
			}
		}

		/// <summary>
		/// Returns the current control being displayed in the actionpanel
		/// </summary>
		public Control CurrentControl
		{
			get {return this.currentcontrol;}
		}
		

		/// <summary>
		/// Runs before the form closes. If the user declines, e.Cancel stops the close; if the user
		/// agrees, the engine shuts down and the whole application exits, not only this window.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Under Mono, Application.Exit below raises Closing again; the answer is already given.
			if (this.exiting)
				return;
			//Showing the dialog in order to ask the user if he wants to close
			if (this.controller.AskBeforeClosing())
			{
				this.logger.Info("User wanted to close System Update.");

				//Execution engine shutdown
				this.controller.Sdk.ShutDownApplication();
			
				base.OnClosing(e);
				
				this.exiting = true;
				Application.Exit();
			}
			else
				//Stop closing if the user doesnt want
				e.Cancel = true;
		}

		/// <summary>
		/// Manages the typed key combinations and acts as response opening
		/// a help topic, invoking some about action or others.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Ctrl shortcuts only act when the matching navigation item is enabled, so a screen
			// that is locked cannot be reached by keyboard either.
			if( e.Control && e.KeyCode.Equals(Keys.E))
			{
				this.logger.Info("Shortcut used. Closing...");
				
				//Closes the application
				this.Close();
			}
			else if (e.Control && e.KeyCode.Equals(Keys.W))
			{
				if (this.navigationpanel.IsItemEnabled(NavigationPanel.NavigationItems.Welcome))
				{
					this.logger.Info("Shortcut used. Setting Welcome screen...");
	
					//Goes to the Welcome screen
					this.Invoke(this.controller.NavigationEvents[0]);
				}
			}
			else if (e.Control && e.KeyCode.Equals(Keys.U))
			{
				if (this.navigationpanel.IsItemEnabled(NavigationPanel.NavigationItems.Search))
				{
					this.logger.Info("Shortcut used. Setting Get New Updates screen...");
	
					//Goes to the Search screen
					this.Invoke(this.controller.NavigationEvents[1]);
				}
			}
			else if (e.Control && e.KeyCode.Equals(Keys.D))
			{
				if (this.navigationpanel.IsItemEnabled(NavigationPanel.NavigationItems.Defer))
				{
					this.logger.Info("Shortcut used. Setting Install Deferred Updates screen...");

					//Goes to the Defer screen
					this.Invoke(this.controller.NavigationEvents[2]);
				}
			}
			else if (e.Control && e.KeyCode.Equals(Keys.S))
			{
				if (this.navigationpanel.IsItemEnabled(NavigationPanel.NavigationItems.Scheduler))
				{
					this.logger.Info("Shortcut used. Setting Schedule Updates screen...");

					//Goes to the Scheduler screen
					this.Invoke(this.controller.NavigationEvents[3]);
				}
			}
			else if (e.Control && e.KeyCode.Equals(Keys.H))
			{
				if (this.navigationpanel.IsItemEnabled(NavigationPanel.NavigationItems.History))
				{
					this.logger.Info("Shortcut used. Setting Installation History screen...");

					//Goes to the History screen
					this.Invoke(this.controller.NavigationEvents[4]);
				}
			}
			else if (e.Control && e.KeyCode.Equals(Keys.R))
			{
				if (this.navigationpanel.IsItemEnabled(NavigationPanel.NavigationItems.Hidden))
				{
					this.logger.Info("Shortcut used. Setting Restore Hidden Updates screen...");

					//Goes to the Hidden screen
					this.Invoke(this.controller.NavigationEvents[5]);
				}
			}
			else if ( e.KeyCode.Equals(Keys.F1) )
			{
				this.logger.Info("Shortcut used. Displaying context help...");
				// F1 goes through the menu item so that its Click handler, ShowContextHelp, does
				// the work.
				this.contexthelpitem.PerformClick();

			}

			// The base call runs for every key, handled or not, so other KeyDown subscribers still
			// get the event.
			base.OnKeyDown(e);
		}
		
		/// <summary>
		/// Disables the main frame show event when Show method was not caused when the application started.
		/// </summary>
		public void DisableShowFlag()
		{
			// Clearing the flag before the form is activated stops OnFirstRunResume from running
			// on that show.
			this.bIsFirstShow = false; 
		}

		private void MainFrame_Load(object sender, EventArgs e)
		{
			// Load fires only the first time the form is shown; the next Activated then triggers
			// the resume once.
			this.bIsFirstShow = true;
		}

		private void MainFrame_Activated(object sender, EventArgs e)
		{
			if (this.currentcontrol is Welcome)
			{
				SetFocusOnShowingScreen();
			}

			if (this.bIsFirstShow)
			{
				// The flag is cleared before the call, so later activations do not run the resume
				// again.
				this.bIsFirstShow = false;
				this.controller.OnFirstRunResume();
			}
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Environment;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// Lets the user configure the automatic update download and installation scheduling options.
	/// </summary>
	public class ScheduleUpdates : Panel, Rendavan.Gui.Util.FocusScreen
	{
		/// <summary>
		/// Logger to log system events to file.
		/// </summary>
		private RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Value of the scheduler lock setting that locks all the components of this panel.
		/// </summary>
		private const string LOCK = "LOCK";
		private SUComboBox runon;
		private SULabel runatlabel;
		private SURadioButton radio1;
		private SURadioButton radio2;
		private SURadioButton radio3;
		private System.Windows.Forms.GroupBox notificationgroup;
		private SUButton cancel;
		private SULabel heading;
		private SUCheckBox enablescheduler;
		private SULabel runonlabel;
		private SUButton save;
		private SUButton reset;
		private SUComboBox frequency;
		private SULabel frequencylabel;
		private SUComboBox runat;
		private SULabel packagetypelabel;
		private SUComboBox packagetype;
		/// <summary>
		/// Keeps track of the frequency selected (true for weekly, false for monthly).
		/// </summary>
		private bool weeklyfrequency = true; // True for Weekly, False for Monthly
		/// <summary>
		/// Keeps track of whether the panel is still being set up with its initial settings.
		/// </summary>
		private bool firsttime = true;		 // For setting up the initial settings
		/// <summary>
		/// Keeps track of whether the item on the "Run On" combobox is current (ie. it is still the default item).
		/// </summary>
		private bool runondefault = true;	 // Determines whether to remove the "None selected" items or not
		/// <summary>
		/// Keeps track of whether the item on the "Run At" combobox is current (ie. it is still the default item).
		/// </summary>
		private bool runatdefault = true;	 // Determines whether to remove the "None selected" items or not
		/// <summary>
		/// Keeps track of the current notification radio button selected.
		/// </summary>
		private int selectedradio = 2;		 // Keeps track of the selected radio option
		/// <summary>
		/// Keeps the default x-location of the comboboxes so that the labels and comboboxes are all aligned.
		/// </summary>
		private int defaultX = 0;			 
		/// <summary>
		/// Holds information about updates, frequency, when to run selected.
		/// </summary>
		private SchedulerInfo schedulerinfo; // Holds information about updates, frequency, when to run selected.

        public ScheduleUpdates(SchedulerInfo info)
		{
			// The info object must not be null, because UseInfo reads it during construction and
			// again on every Reset.
			schedulerinfo = info;
			InitializeComponent();
			AdjustComponent();
		}
		
		/// <summary>
		/// Adds custom components.
		/// </summary>
		private void InitializeComponent()
		{
			packagetype					= new SUComboBox();
			packagetypelabel			= new SULabel();
			runat						= new SUComboBox();
			frequencylabel				= new SULabel();
			frequency					= new SUComboBox();
			save						= new SUButton();
			reset						= new SUButton();
			runonlabel					= new SULabel();
			enablescheduler				= new SUCheckBox();
			heading						= new SULabel();
			cancel						= new SUButton();
			notificationgroup			= new System.Windows.Forms.GroupBox();
			radio3						= new SURadioButton();
			radio2						= new SURadioButton();
			radio1						= new SURadioButton();
			runatlabel					= new SULabel();
			runon						= new SUComboBox();
			this.notificationgroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// packagetype
			// 
			this.packagetype.Enabled = false;
			this.packagetype.Items.AddRange(new object[] {
																"Critical Updates Only",
																"Critical and Recommended Updates"});
			this.packagetype.Location = new System.Drawing.Point(156, 70);
			this.packagetype.Name = "packagetype";
			this.packagetype.SelectedIndex = 0;
			this.packagetype.Size = new System.Drawing.Size(199, 21);
			this.packagetype.TabIndex = 3;
			// 
			// packagetypelabel
			// 
			this.packagetypelabel.AutoSize = true;
			this.packagetypelabel.Enabled = false;
			this.packagetypelabel.Location = new System.Drawing.Point(35, 72);
			this.packagetypelabel.Name = "packagetypelabel";
			this.packagetypelabel.Size = new System.Drawing.Size(109, 16);
			this.packagetypelabel.TabIndex = 2;
			this.packagetypelabel.Text = "Select package type:";
			//
			// runat
			//
			this.runat.Enabled = false;
			this.runat.Items.AddRange(new object[] {
													"3:00 PM",
													"4:00 PM",
													"5:00 PM"});
			this.runat.Location = new System.Drawing.Point(155, 189);
			this.runat.Name = "runat";
			this.runat.SelectedIndex = 1;
			this.runat.Size = new System.Drawing.Size(91, 21);
			this.runat.TabIndex = 11;
			// 
			// frequencylabel
			// 
			this.frequencylabel.AutoSize = true;
			this.frequencylabel.Enabled = false;
			this.frequencylabel.Location = new System.Drawing.Point(35, 102);
			this.frequencylabel.Name = "frequencylabel";
			this.frequencylabel.Size = new System.Drawing.Size(92, 16);
			this.frequencylabel.TabIndex = 4;
			this.frequencylabel.Text = "Select frequency:";
			// 
			// frequency
			// 
			this.frequency.Enabled = false;
			this.frequency.Items.AddRange(new object[] {
															"Weekly",
															"Monthly"});
			this.frequency.Location = new System.Drawing.Point(156, 100);
			this.frequency.Name = "frequency";
			this.frequency.SelectedIndex = 0;
			this.frequency.Size = new System.Drawing.Size(72, 21);
			this.frequency.TabIndex = 5;
			// 
			// save
			// 
			this.save.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.save.Enabled = false;
			this.save.Location = new System.Drawing.Point(300, 340);
			this.save.Name = "save";
			this.save.TabIndex = 14;
			this.save.Text = "Save";
			// 
			// reset
			// 
			this.reset.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.reset.Enabled = false;
			this.reset.Location = new System.Drawing.Point(200, 340);
			this.reset.Name = "reset";
			this.reset.TabIndex = 13;
			this.reset.Text = "Reset";
			// 
			// runonlabel
			// 
			this.runonlabel.AutoSize = true;
			this.runonlabel.Enabled = false;
			this.runonlabel.Location = new System.Drawing.Point(35, 162);
			this.runonlabel.Name = "runonlabel";
			this.runonlabel.Size = new System.Drawing.Size(44, 16);
			this.runonlabel.TabIndex = 9;
			this.runonlabel.Text = "Run on:";
			// 
			// enablescheduler
			// 
			this.enablescheduler.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.enablescheduler.Location = new System.Drawing.Point(21, 41);
			this.enablescheduler.Name = "enablescheduler";
			this.enablescheduler.Size = new System.Drawing.Size(463, 24);
			this.enablescheduler.TabIndex = 1;
			this.enablescheduler.Text = "Enable automatic updates";
			// 
			// heading
			// 
			this.heading.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.heading.Location = new System.Drawing.Point(20, 15);
			this.heading.Name = "heading";
			this.heading.Size = new System.Drawing.Size(463, 23);
			this.heading.TabIndex = 0;
			this.heading.Text = "Use the following options to configure the System Update Scheduler";
			// 
			// cancel
			// 
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.cancel.Location = new System.Drawing.Point(400, 340);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 15;
			this.cancel.Text = "Cancel";
			// 
			// notificationgroup
			// 
			this.notificationgroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.notificationgroup.Controls.AddRange(new System.Windows.Forms.Control[] {
																							this.radio3,
																							this.radio2,
																							this.radio1});
			this.notificationgroup.Enabled = false;
			this.notificationgroup.Location = new System.Drawing.Point(35, 221);
			this.notificationgroup.Name = "notificationgroup";
			this.notificationgroup.Size = new System.Drawing.Size(444, 110);
			this.notificationgroup.TabIndex = 12;
			this.notificationgroup.TabStop = false;
			this.notificationgroup.Text = "Notification Preferences";
			// 
			// radio3
			// 
			this.radio3.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.radio3.Enabled = false;
			this.radio3.Location = new System.Drawing.Point(15, 75);
			this.radio3.Name = "radio3";
			this.radio3.Size = new System.Drawing.Size(422, 30);
			this.radio3.TabIndex = 2;
			this.radio3.Text = "Automatically download updates, but do not install them (notify me when they are ready to install)";
			// 
			// radio2
			// 
			this.radio2.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.radio2.Checked = true;
			this.radio2.Enabled = false;
			this.radio2.Location = new System.Drawing.Point(15, 45);
			this.radio2.Name = "radio2";
			this.radio2.Size = new System.Drawing.Size(422, 24);
			this.radio2.TabIndex = 1;
			this.radio2.TabStop = true;
			this.radio2.Text = "Notify me when updates are available, but do not download or install them";
			// 
			// radio1
			// 
			this.radio1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.radio1.Enabled = false;
			this.radio1.Location = new System.Drawing.Point(15, 15);
			this.radio1.Name = "radio1";
			this.radio1.Size = new System.Drawing.Size(422, 24);
			this.radio1.TabIndex = 0;
			this.radio1.Text = "Automatically download and install updates";
			// 
			// runatlabel
			// 
			this.runatlabel.AutoSize = true;
			this.runatlabel.Enabled = false;
			this.runatlabel.Location = new System.Drawing.Point(35, 191);
			this.runatlabel.Name = "runatlabel";
			this.runatlabel.Size = new System.Drawing.Size(41, 16);
			this.runatlabel.TabIndex = 11;
			this.runatlabel.Text = "Run at:";
			// 
			// runon
			// 
			this.runon.Enabled = false;
			this.runon.Items.AddRange(new object[] {
														"Sunday",
														"Monday",
														"Tuesday",
														"Wednesday",
														"Thursday",
														"Friday",
														"Saturday"});
			this.runon.Location = new System.Drawing.Point(156, 160);
			this.runon.Name = "runon";
			this.runon.SelectedIndex = 1;
			this.runon.Size = new System.Drawing.Size(91, 21);
			this.runon.TabIndex = 10;
			// 
			// ScheduleUpdates
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		this.runat,
																		this.runatlabel,
																		this.cancel,
																		this.save,
																		this.reset,
																		this.notificationgroup,
																		this.runon,
																		this.runonlabel,
																		this.frequency,
																		this.frequencylabel,
																		this.packagetype,
																		this.packagetypelabel,
																		this.enablescheduler,
																		this.heading});
			this.Name = "Schedule Updates";
			this.Size = new System.Drawing.Size(505, 404);
			this.notificationgroup.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// Adds event handler methods to their relevant components.
		/// </summary>
		private void AdjustComponent()
		{
			this.notificationgroup.Font = Tools.PlainFont;
			enablescheduler.CheckedChanged += new EventHandler(EnableDisableComponents);
			packagetype.SelectedIndexChanged += new EventHandler(DisableRadio);
			frequency.SelectedIndexChanged += new EventHandler(FrequencyChanged);
			runon.SelectedIndexChanged += new EventHandler(RunOnChanged);
			runat.SelectedIndexChanged += new EventHandler(RunAtChanged);
			radio1.CheckedChanged += new EventHandler(Radio1Selected);
			radio2.CheckedChanged += new EventHandler(Radio2Selected);
			radio3.CheckedChanged += new EventHandler(Radio3Selected);
            
			SetNLSTexts();
			// Loading runs while firsttime is true, so the defaults in the disabled branch are
			// applied only at construction. Reset then leaves the user's disabled-state values
			// alone.
			UseInfo(this, EventArgs.Empty);
			firsttime = false;

			// The order matters. The texts are set first because sizes depend on them, sizes are
			// measured before defaultX is used for placement, and placement happens before the
			// layout pass.
			SetMinimumSize();
			SetDefaultLocation();
			ArrangeItems();
			SizeChanged += new EventHandler(AdjustSize);
			// Loading the settings above fires change handlers that can enable Save. The screen
			// opens with Save off until the user changes something.
			save.Enabled = false;
			reset.Click += new EventHandler(UseInfo);
			// Runs after every other setup step so that a locked configuration disables all
			// controls, including the checkbox. The match ignores case and surrounding spaces, so
			// " lock " also counts.
			if (Rendavan.Environment.EnvironmentManager.Instance.SchedulerLock.Trim().ToUpper().Equals(LOCK.ToUpper()))
			{
				Lock_Unlock_All_Components(false);
			}
		}
		
		/// <summary>
		/// Initializes the component so that it behaves based on the information from the SchedulerInfo object passed to it.
		/// </summary>
		private void UseInfo(object sender, EventArgs args)
		{
			if (schedulerinfo.Enabled)
			{
				enablescheduler.Checked = true;
				// A NotifyOptions value outside 0 to 2 leaves the radio buttons and selectedradio
				// as they were.
				switch (schedulerinfo.NotifyOptions)
				{
					case 0:
						radio1.Checked = true;
						selectedradio = 1;
						break;
					case 1:
						radio2.Checked = true;
						selectedradio = 2;
						break;
					case 2:
						radio3.Checked = true;
						selectedradio = 3;
						break;
				}
				SelectedPackageType = (SchedulerInfo.UpdateTypeEnum)schedulerinfo.TypeOfUpdates;
				// After SetNLSTexts the frequency list is freshly filled with nothing selected.
				// Setting an index here fires FrequencyChanged, which refills "Run On" with the
				// weekday or month-day entries before they are selected below.
				frequency.SelectedIndex = schedulerinfo.Frequency;
				// Selecting index 1 first fires RunOnChanged while the "None selected" entry is
				// still present, which removes that entry. The stored RunOn is then applied to the
				// list without the placeholder, so weekly RunOn 0 means Sunday.
				runon.SelectedIndex = 1;
				// This works the same way for the hour list: selecting index 1 drops "No hour
				// selected", and stored RunAt 0 means 12:00 AM.
				runat.SelectedIndex = 1;
				runon.SelectedIndex = schedulerinfo.RunOn;
				runat.SelectedIndex = schedulerinfo.RunAt;
			}
			else
			{
				enablescheduler.Checked = false;
				if (firsttime)
				{
					packagetype.SelectedIndex = 0;	//combobox
					frequency.SelectedIndex = 0;	//combobox
					runon.SelectedIndex = 0;			//combobox
					runat.SelectedIndex = 0;			//combobox
					radio2.Checked = true;
					selectedradio = 2;
				}
			}
			// The freshly loaded state counts as having no pending changes.
			EnableSaveAndReset(false);
		}
		
		/// <summary>
		/// Sets the user-displayed text for all the components in this panel.
		/// </summary>
		private void SetNLSTexts()
		{
			this.heading.Text = ResourceManager.GetString("SCHEDULE_UPDATES_HEADING_TEXT");
			this.enablescheduler.Text = ResourceManager.GetString("ENABLE_SCHEDULER_TEXT");

			this.packagetypelabel.Text = ResourceManager.GetString("SCHEDULER_PACKAGES_TYPE_TEXT");
			this.packagetype.Items.Clear();
			this.packagetype.Items.AddRange(new object[] {ResourceManager.GetString("CRITICAL_UPDATES_TEXT"), ResourceManager.GetString("RECOMMENDED_UPDATES_TEXT"), ResourceManager.GetString("ALL_UPDATES_TEXT")});
			
			this.frequencylabel.Text = ResourceManager.GetString("FREQUENCY_TEXT");
			this.frequency.Items.Clear();
			this.frequency.Items.AddRange(new object[] {ResourceManager.GetString("WEEKLY_TEXT"), ResourceManager.GetString("MONTHLY_TEXT")});

            this.runonlabel.Text = ResourceManager.GetString("RUN_ON_TEXT");
			this.runon.Items.Clear();
            this.runon.Items.AddRange(new object[] {ResourceManager.GetString("NONE_SELECTED_WEEKLY_TEXT"), ResourceManager.GetString("SUNDAY_TEXT"), ResourceManager.GetString("MONDAY_TEXT"), ResourceManager.GetString("TUESDAY_TEXT"), ResourceManager.GetString("WEDNESDAY_TEXT"), ResourceManager.GetString("THURSDAY_TEXT"), ResourceManager.GetString("FRIDAY_TEXT"), ResourceManager.GetString("SATURDAY_TEXT")});
			
            this.runatlabel.Text = ResourceManager.GetString("RUN_AT_TEXT");
			this.runat.Items.Clear();
			this.runat.Items.AddRange(new object[] {ResourceManager.GetString("NO_HOUR_SELECTED_TEXT"), "12:00 " + ResourceManager.GetString("AM_TEXT"), "1:00 " + ResourceManager.GetString("AM_TEXT"), "2:00 " + ResourceManager.GetString("AM_TEXT"), "3:00 " + ResourceManager.GetString("AM_TEXT"), "4:00 " + ResourceManager.GetString("AM_TEXT"), "5:00 " + ResourceManager.GetString("AM_TEXT"), "6:00 " + ResourceManager.GetString("AM_TEXT"), "7:00 " + ResourceManager.GetString("AM_TEXT"), "8:00 " + ResourceManager.GetString("AM_TEXT"), "9:00 " + ResourceManager.GetString("AM_TEXT"), "10:00 " + ResourceManager.GetString("AM_TEXT"), "11:00 " + ResourceManager.GetString("AM_TEXT"), "12:00 " + ResourceManager.GetString("PM_TEXT"), "1:00 " + ResourceManager.GetString("PM_TEXT"), "2:00 " + ResourceManager.GetString("PM_TEXT"), "3:00 " + ResourceManager.GetString("PM_TEXT"), "4:00 " + ResourceManager.GetString("PM_TEXT"), "5:00 " + ResourceManager.GetString("PM_TEXT"), "6:00 " + ResourceManager.GetString("PM_TEXT"), "7:00 " + ResourceManager.GetString("PM_TEXT"), "8:00 " + ResourceManager.GetString("PM_TEXT"), "9:00 " + ResourceManager.GetString("PM_TEXT"), "10:00 " + ResourceManager.GetString("PM_TEXT"), "11:00 " + ResourceManager.GetString("PM_TEXT")});

            this.notificationgroup.Text = ResourceManager.GetString("NOTIFICATION_TEXT");
			this.radio1.Text = ResourceManager.GetString("DOWNLOAD_AND_INSTALL_TEXT");
			this.radio2.Text = ResourceManager.GetString("NOTIFY_TEXT");
			this.radio3.Text = ResourceManager.GetString("DOWNLOAD_AND_NOTIFY_TEXT");

			this.reset.Text = ResourceManager.GetString("RESET_TEXT");
			this.save.Text = ResourceManager.GetString("SAVE_TEXT");
			this.cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
		}
		
		/// <summary>
		/// Sets the size of each component of this panel to their minimum size.
		/// Also determines the distance from the comboboxes to the right edge of the label to their left.
		/// </summary>
		private void SetMinimumSize()
		{
			// Set the minimum size of each component
			enablescheduler.Size = Tools.GetLineSize(enablescheduler);
			packagetypelabel.Size = Tools.GetLineSize(packagetypelabel);
			if (packagetypelabel.Width > defaultX) defaultX = packagetypelabel.Width;
			packagetype.Size = Tools.GetLineSize(packagetype);
			frequencylabel.Size = Tools.GetLineSize(frequencylabel);
			if (frequencylabel.Width > defaultX) defaultX = frequencylabel.Width;
			frequency.Size = Tools.GetLineSize(frequency);
			runonlabel.Size = Tools.GetLineSize(runonlabel);
			if (runonlabel.Width > defaultX) defaultX = runonlabel.Width;
			runon.Size = Tools.GetLineSize(runon);
			runatlabel.Size = Tools.GetLineSize(runatlabel);
			if (runatlabel.Width > defaultX) defaultX = runatlabel.Width;
			runat.Size = Tools.GetLineSize(runat);
			// The combo boxes sit 50 pixels to the right of the widest label's width. For example,
			// a widest label of 109 places them at x = 159.
			defaultX += 50;
			reset.Size = Tools.GetLineSize(reset);
			save.Size = Tools.GetLineSize(save);
			cancel.Size = Tools.GetLineSize(cancel);
		}

		/// <summary>
		/// Arranges the items to fit the new size when the user resizes the window.
		/// </summary>
		private void AdjustSize(object sender, EventArgs args) => ArrangeItems();
		
		/// <summary>
		/// Arranges the comboboxes so that they are a set distance away from each label.
		/// </summary>
		private void SetDefaultLocation()
		{
			packagetype.Location = new Point(defaultX, 0);
			frequency.Location = new Point(defaultX, 0);
			runon.Location = new Point(defaultX, 0);
			runat.Location = new Point(defaultX, 0);
		}
		
		/// <summary>
		/// Arranges the items in this panel according to the overall width and height.
		/// </summary>
		private void ArrangeItems()
		{
			int ypos = 25;
			
			heading.Width = this.Width - 41;
			ypos = ypos + Tools.ArrangeItem(heading, ypos, 0);

			ypos = ypos + Tools.ArrangeItem(enablescheduler, ypos, 5);

			Tools.ArrangeItem(packagetypelabel, ypos, 0);
			// Each combo box is raised 3 pixels so that its text lines up with its label. ypos
			// then advances by the combo box's height.
			ypos = ypos + Tools.ArrangeItem(packagetype, ypos - 3, 0);

			Tools.ArrangeItem(frequencylabel, ypos, 0);
			ypos = ypos + Tools.ArrangeItem(frequency, ypos - 3, 0);

			Tools.ArrangeItem(runonlabel, ypos, 0);
			ypos = ypos + Tools.ArrangeItem(runon, ypos - 3, 0);

			Tools.ArrangeItem(runatlabel, ypos, 0);
			ypos = ypos + Tools.ArrangeItem(runat, ypos - 3, 0);

			notificationgroup.Location = new Point(notificationgroup.Location.X, ypos);
			notificationgroup.Width = this.Width - 70;
			// The radio buttons start below the group box caption.
			int ycalc = SystemInformation.CaptionHeight;
			radio1.Width = notificationgroup.Width - 22;
			ycalc = ycalc + Tools.ArrangeItem(radio1, ycalc, 0);
			radio2.Width = notificationgroup.Width - 22;
			ycalc = ycalc + Tools.ArrangeItem(radio2, ycalc, 0);
			radio3.Width = notificationgroup.Width - 22;
			ycalc = ycalc + Tools.ArrangeItem(radio3, ycalc, 5);
			notificationgroup.Height = ycalc + 1;

			// Width calcs
			int xpos = this.Width - cancel.Width - save.Width - reset.Width - 40;
			ypos = this.Height - cancel.Height - 20;
			reset.Location = new Point(xpos, ypos);
			save.Location = new Point(xpos = xpos + reset.Width + 10, ypos );
			cancel.Location = new Point(xpos = xpos + save.Width + 10, ypos);
		}
		
		/// <summary>
		/// Determines whether the components on the panel should be enabled or disabled by examining the state of the
		/// "Enable Scheduler" checkbox.
		/// </summary>
		private void EnableDisableComponents(object sender, EventArgs args)
		{
			bool enabled = enablescheduler.Checked;
			packagetypelabel.Enabled = enabled;
			packagetype.Enabled = enabled;
			frequencylabel.Enabled = enabled;
			frequency.Enabled = enabled;
			runonlabel.Enabled = enabled;
			runon.Enabled = enabled;
            runatlabel.Enabled = enabled;
			runat.Enabled = enabled;
			notificationgroup.Enabled = enabled;
			radio1.Enabled = enabled;
			radio2.Enabled = enabled;
			radio3.Enabled = enabled;
			if (!enabled)
			{
				radio2.Checked = true;
				selectedradio = 2;
				packagetype.SelectedIndex = 0;
				// Selecting Monthly and then Weekly always fires FrequencyChanged, even when
				// Weekly was already selected. This refills "Run On" with its placeholder and
				// marks it as the default again.
				frequency.SelectedIndex = 1;
				frequency.SelectedIndex = 0;
				// The hour list is rebuilt so that the "No hour selected" placeholder is back at
				// index 0.
				runat.Items.Clear();
				runat.Items.AddRange(new object[] {ResourceManager.GetString("NO_HOUR_SELECTED_TEXT"), "12:00 " + ResourceManager.GetString("AM_TEXT"), "1:00 " + ResourceManager.GetString("AM_TEXT"), "2:00 " + ResourceManager.GetString("AM_TEXT"), "3:00 " + ResourceManager.GetString("AM_TEXT"), "4:00 " + ResourceManager.GetString("AM_TEXT"), "5:00 " + ResourceManager.GetString("AM_TEXT"), "6:00 " + ResourceManager.GetString("AM_TEXT"), "7:00 " + ResourceManager.GetString("AM_TEXT"), "8:00 " + ResourceManager.GetString("AM_TEXT"), "9:00 " + ResourceManager.GetString("AM_TEXT"), "10:00 " + ResourceManager.GetString("AM_TEXT"), "11:00 " + ResourceManager.GetString("AM_TEXT"), "12:00 " + ResourceManager.GetString("PM_TEXT"), "1:00 " + ResourceManager.GetString("PM_TEXT"), "2:00 " + ResourceManager.GetString("PM_TEXT"), "3:00 " + ResourceManager.GetString("PM_TEXT"), "4:00 " + ResourceManager.GetString("PM_TEXT"), "5:00 " + ResourceManager.GetString("PM_TEXT"), "6:00 " + ResourceManager.GetString("PM_TEXT"), "7:00 " + ResourceManager.GetString("PM_TEXT"), "8:00 " + ResourceManager.GetString("PM_TEXT"), "9:00 " + ResourceManager.GetString("PM_TEXT"), "10:00 " + ResourceManager.GetString("PM_TEXT"), "11:00 " + ResourceManager.GetString("PM_TEXT")});
				runat.SelectedIndex = 0;
				runatdefault = true;
				runat.Size = Tools.GetLineSize(runat);
			}

			EnableSaveAndReset(true);
		}

        /// <summary>
        /// Unlock or enable all the settings in the panel. This method is used when the scheduler
        /// settings are locked by the environment configuration.
        /// </summary>
        private void Lock_Unlock_All_Components(bool b) { 
            enablescheduler.Enabled = b;
            packagetypelabel.Enabled = b;
			packagetype.Enabled = b;
			frequencylabel.Enabled = b;
			frequency.Enabled = b;
			runonlabel.Enabled = b;
			runon.Enabled = b;
			runatlabel.Enabled = b;
			runat.Enabled = b;
            notificationgroup.Enabled = b;
			radio1.Enabled = b;
			radio2.Enabled = b;
			radio3.Enabled = b;
        }
        
        /// <summary>
		/// Disables the download radio buttons if the "Recommended" package type is selected.
		/// </summary>
		private void DisableRadio(object sender, EventArgs args)
		{
			// Recommended-only packages allow just the notify option, so the download choices are
			// disabled while it is selected.
			if ((SelectedPackageType == SchedulerInfo.UpdateTypeEnum.RECOMMENDED))
			{
				radio1.Enabled = false;
				radio3.Enabled = false;
			}
			else
			{
				radio1.Enabled = true;
				radio3.Enabled = true;
			}
			EnableSaveAndReset(true);
		}

		/// <summary>
		/// Refills the "Run On" combobox with weekdays or days of the month, depending on whether the frequency
		/// has been changed to "weekly" or "monthly", and selects its "None selected" entry.
		/// </summary>
		private void FrequencyChanged(object sender, EventArgs args)
		{
			runon.Items.Clear();
			if (frequency.SelectedIndex == 0)	// Weekly
			{
				weeklyfrequency = true;
				runon.Items.AddRange(new object[] {ResourceManager.GetString("NONE_SELECTED_WEEKLY_TEXT"), ResourceManager.GetString("SUNDAY_TEXT"), ResourceManager.GetString("MONDAY_TEXT"), ResourceManager.GetString("TUESDAY_TEXT"), ResourceManager.GetString("WEDNESDAY_TEXT"), ResourceManager.GetString("THURSDAY_TEXT"), ResourceManager.GetString("FRIDAY_TEXT"), ResourceManager.GetString("SATURDAY_TEXT")});
				// The flag is set back to true after the placeholder is selected, so the next
				// non-zero pick removes the placeholder in RunOnChanged.
				runondefault = false;
				runon.SelectedIndex = 0;
				runondefault = true;
				EnableSaveAndReset(true);
			}
			else						        // Monthly
			{
				weeklyfrequency = false;
				runon.Items.AddRange(new object[] {ResourceManager.GetString("NONE_SELECTED_MONTHLY_TEXT"), "1", "2", "3", "4", "5", "6", "7", "8", "9", 
                                                        "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20", "21", "22", "23", "24", "25", "26", "27", "28"});
				runondefault = false;
				runon.SelectedIndex = 0;
				runondefault = true;
				EnableSaveAndReset(true);
			}
			runon.Size = Tools.GetLineSize(runon);
			runon.Invalidate();
		}

		/// <summary>
		/// Removes the "None selected" entry from the Run On combobox once the user
		/// selects another entry.
		/// </summary>
		private void RunOnChanged(object sender, EventArgs args)
		{
			if ((runondefault) && (runon.SelectedIndex != 0))
			{
				// Removing entry 0 shifts every later entry down by one. Monday, picked at index
				// 2, ends up at index 1, which is the index that gets stored.
				runondefault = false;
				runon.Items.RemoveAt(0);
			}
			EnableSaveAndReset(true);
		}

		/// <summary>
		/// Removes the "No hour selected" entry from the Run At combobox once the user
		/// selects another time.
		/// </summary>
		private void RunAtChanged(object sender, EventArgs args)
		{
			if ((runatdefault) && (runat.SelectedIndex != 0))
			{
				runatdefault = false;
				runat.Items.RemoveAt(0);
			}
			EnableSaveAndReset(true);
		}

		/// <summary>
		/// If the "Notify" option was selected before, removes the Recommended option from the package type
		/// combobox while keeping the selected package type.
		/// </summary>
		private void Radio1Selected(object sender, EventArgs args)
		{
			if (selectedradio == 2)
			{
				// The package type is read before Clear because clearing the items drops the
				// selection and the getter would then read the wrong value. With three items,
				// index 2 (ALL) becomes index 1 in the two-item list.
				SchedulerInfo.UpdateTypeEnum temp = SelectedPackageType;
				packagetype.Items.Clear();
				packagetype.Items.AddRange(new object[] {ResourceManager.GetString("CRITICAL_UPDATES_TEXT"), ResourceManager.GetString("ALL_UPDATES_TEXT")});
				SelectedPackageType = temp;
				
			}
			selectedradio = 1;
			EnableSaveAndReset(true);
			packagetype.Size = Tools.GetLineSize(packagetype);
			packagetype.Invalidate();
		}

		/// <summary>
		/// If another option was selected before, restores the Recommended option in the package type
		/// combobox while keeping the selected package type.
		/// </summary>
		private void Radio2Selected(object sender, EventArgs args)
		{
			if (selectedradio != 2)
			{
				// Same as in Radio1Selected, but the three-item list is restored. Here ALL moves
				// from index 1 back to index 2.
				SchedulerInfo.UpdateTypeEnum temp = SelectedPackageType;
				packagetype.Items.Clear();
				packagetype.Items.AddRange(new object[] {ResourceManager.GetString("CRITICAL_UPDATES_TEXT"), ResourceManager.GetString("RECOMMENDED_UPDATES_TEXT"), ResourceManager.GetString("ALL_UPDATES_TEXT")});
				SelectedPackageType = temp;
			}
			selectedradio = 2;
			EnableSaveAndReset(true);
			packagetype.Size = Tools.GetLineSize(packagetype);
			packagetype.Invalidate();
		}

		/// <summary>
		/// If the "Notify" option was selected before, removes the Recommended option from the package type
		/// combobox while keeping the selected package type.
		/// </summary>
		private void Radio3Selected(object sender, EventArgs args)
		{
			if (selectedradio == 2)
			{
				SchedulerInfo.UpdateTypeEnum temp = SelectedPackageType;
				packagetype.Items.Clear();
				packagetype.Items.AddRange(new object[] {ResourceManager.GetString("CRITICAL_UPDATES_TEXT"), ResourceManager.GetString("ALL_UPDATES_TEXT")});
				SelectedPackageType = temp;
			}
			selectedradio = 3;
			EnableSaveAndReset(true);
			packagetype.Size = Tools.GetLineSize(packagetype);
			packagetype.Invalidate();
		}

		/// <summary>
		/// Determines whether the Save button should be enabled or not.
		/// </summary>
		private void EnableSaveAndReset(bool enable)
		{
			if (enable)
			{
				// Save is enabled only once both a day and an hour have been picked, or when
				// automatic updates are switched off. Reset follows the enable flag alone.
				if ((!runondefault && !runatdefault) || !enablescheduler.Checked)
				{
					save.Enabled = enable;
				}
				else
				{
					save.Enabled = false;
				}
			}
			else
			{
				save.Enabled = enable;
			}
			reset.Enabled = enable;
		}
		
		/// <summary>
		/// Sets the Focus screen on this panel.
		/// </summary>
		public void SetFocusScreen() => enablescheduler.Focus();

		#region Public methods
		/// <summary>
		/// Sets the action method to take when the Save button or Cancel button is clicked.
		/// </summary>
		/// <param name="eh">An array of event handler methods.</param>
		public void SetActions(EventHandler[] eh)
		{
			// eh must hold at least two handlers: index 0 runs on Save and index 1 on Cancel.
			save.Click += eh[0];
			cancel.Click += eh[1];
		}
		#endregion
			
		#region public properties
		/// <summary>
		/// Gets the value to determine whether the user has made any changes.
		/// </summary>
		public bool ChangesMade => reset.Enabled;

		/// <summary>
		/// Gets the information of this component.
		/// </summary>
		public SchedulerInfo SchedulerInfo
		{
			get
			{
				SchedulerInfo info = new SchedulerInfo();
				info.Enabled = enablescheduler.Checked;
				info.TypeOfUpdates = (int)SelectedPackageType;
				info.Frequency = frequency.SelectedIndex;
				info.RunOn = runon.SelectedIndex;
				info.RunAt = runat.SelectedIndex;
				// selectedradio runs from 1 to 3 and NotifyOptions from 0 to 2. This is the
				// inverse of the switch in UseInfo.
				info.NotifyOptions = selectedradio - 1;
				return info;
			}
		}
		#endregion

		#region private properties
		/// <summary>
		/// Gets or sets the type of packages selected by the combobox.
		/// </summary>
		private SchedulerInfo.UpdateTypeEnum SelectedPackageType
		{
			get
			{
				// The list holds two items while a download option is chosen (Critical, All) and
				// three otherwise (Critical, Recommended, All).
				if (packagetype.Items.Count == 2) 
				{
					if(packagetype.SelectedIndex == 1)
						return SchedulerInfo.UpdateTypeEnum.ALL;
					else
						return SchedulerInfo.UpdateTypeEnum.CRITICAL;
				}
				else
				{
					// With three items, the index is cast directly to the enum, so this relies on
					// the enum values matching the list order.
					return (SchedulerInfo.UpdateTypeEnum)packagetype.SelectedIndex;
				}
			}
			// Values other than the three handled here leave the selection as it was.
			set	// CRITICAL ONLY, RECOMMENDED ONLY, CRITICAL AND RECOMMENDED
			{
				if (value == SchedulerInfo.UpdateTypeEnum.CRITICAL) // Critical updates only
					packagetype.SelectedIndex = 0;
				else if (value == SchedulerInfo.UpdateTypeEnum.ALL) // All updates
				{
					// ALL sits at a different index depending on which list is shown. For any
					// other item count the selection is left unchanged.
					if (packagetype.Items.Count == 2)
						packagetype.SelectedIndex = 1;
					else if (packagetype.Items.Count == 3)
						packagetype.SelectedIndex = 2;
				}
				else if (value == SchedulerInfo.UpdateTypeEnum.RECOMMENDED)
					packagetype.SelectedIndex = 1;
			}
		}
		#endregion
	}
}

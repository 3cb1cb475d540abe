using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Util.Log;

using Rendavan.Beans;
using Rendavan.Gui;

using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// This is the grid that is used in the benefit page. 
	/// </summary>
	public class ReviewGrid : Panel
	{
		private Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;
		private int ylocation = 0;

		private Update[] updatestoinstall = null;
		private Update[] updatestodefer = null;

		private SULabel title;

		private Panel updatepanel;	
		// panel containing all the critical updates. also contains noneselected
		private ArrayList reviewlist;
		private UpdateDetails[] updatedetails;
		private SULabel empty;

		private EventHandler reviewhandler;
		private EventHandler deferhandler;
		
		public ReviewGrid(UpdateDetails[] upd, EventHandler[] eh)
		{
			logger.Fine("Creating Review Grid");
			updatedetails = upd;
			// The array must hold at least two handlers: index 0 runs after review, index 1 on
			// defer.
			reviewhandler = eh[0];
			deferhandler = eh[1];
			InitializeComponent();
			AdjustComponent();
			UseUpdates();
		}
		
		/// <summary>  
		/// Sets up the initial state of the panel 
		/// </summary>
		private void InitializeComponent()
		{
			updatepanel = new Panel();
			title = new SULabel();
			
			SuspendLayout();
			
			// 
			// updatepanel
			// 
			updatepanel.Dock = System.Windows.Forms.DockStyle.Top;
			updatepanel.Location = new System.Drawing.Point(0, 23);
			updatepanel.Name = "updatepanel";
			updatepanel.Size = new System.Drawing.Size(400, 87);
			updatepanel.TabIndex = 1;
			// 
			// title
			// 
			title.BackColor = System.Drawing.SystemColors.ControlLight;
			title.Dock = System.Windows.Forms.DockStyle.Top;
			title.Location = new System.Drawing.Point(0, 0);
			title.Name = "title";
			title.Size = new System.Drawing.Size(400, 23);
			title.TabIndex = 0;
			title.Text = "Type Of Updates";
			title.TextAlign = ContentAlignment.MiddleLeft;
			
			// 
			// ReviewGrid
			// 
			Controls.Add(updatepanel);		
			Controls.Add(title);
			Name = "ReviewGrid";
			Size = new System.Drawing.Size(400, 500);

			ResumeLayout(false);
		}
		
		
		private void AdjustComponent()
		{
			logger.Fine("Adjusting Review Grid");
			empty = new SULabel();
			empty.Location = new Point(21, 10);
			empty.Name = "NoneSelected";
			empty.AutoSize = true;
			empty.Text = ResourceManager.GetString("NO_SELECTIONS_TEXT", new string[0]);
			reviewlist = new ArrayList();

			title.Font = Tools.BoldFont;
			// The title is sized from the font, with 10 pixels of padding over the point size. For
			// example, a 9-point font gives a height of 19.
			title.Height = 10 + (int)title.Font.Size;
			Height = title.Height;
			BackColor = SystemColors.Window;
		}


		public void ArrangeItems()
		{
			ylocation = 0;
			// With no entries, the height is left for the "none selected" label, which is placed
			// 10 pixels down with padding below it.
			if(reviewlist.Count == 0)
			ylocation = 20 + empty.Height;
			else
			{
				// loop through all the updates and set the locations, and 
				// set width of ReviewUpdate according to the size of grid
				foreach(ReviewUpdate ru in reviewlist)
				{
					ru.Location = new Point(0, ylocation);
					ru.Width = updatepanel.Width;
					ylocation += ru.Height;
				}
			}
			Height = ylocation + title.Height;
		}

		public override string Text
		{
			get { return title.Text; }
			set { title.Text = value; }
		}
	
		private void SetTabOrder()
		{
			int i = reviewlist.Count;
			int j = 1;
			foreach(ReviewUpdate ru in reviewlist)
			ru.TabIndex = i - j++;
		}
		
		private void UseUpdates()
		{
			ReviewUpdate ru;
			foreach(UpdateDetails u in updatedetails)
			if(!u.Type.Equals(UpdateDetails.ReviewType.PICKLIST))
			{
				ru = new ReviewUpdate(u);
				ru.SetReviewAction(new EventHandler(ReviewButtonPressed));
				ru.SetDeferAction(deferhandler);
				AddUpdate(ru);
			}
			
			if(reviewlist.Count == 0)
			AddEmpty();
			SetTabOrder();
		}

		/// <summary>
		/// Adds ReviewUpdate to the panel updatepanel which holds all the "reviewable" updates.
		/// Changes in panel are reflected in the actual panel, too.
		/// </summary>
		/// <param name="u"> The Update panel to add </param>
		private void AddUpdate(ReviewUpdate u)
		{
			u.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			u.Dock = DockStyle.Top;
			ylocation += u.Height;
			updatepanel.Controls.Add(u);
			reviewlist.Add(u);
			updatepanel.Height += u.Height;
			Height += u.Height;
		}
		
		/// <summary>
		/// Adds a label saying that no selections are there.
		/// This should only be called if reviewupdate count is 0.
		/// </summary>
		private void AddEmpty()
		{
			updatepanel.Controls.Add(empty);
			// This adds the same 20-pixel padding that ArrangeItems uses for the empty state.
			Height += 20 + empty.Height;
			empty.Invalidate();
		}

		/// <summary>
		/// This method removes an Update panel from the "reviewable" panel
		/// and sets the type of its update back to the picklist.
		/// If no updates are left, the empty label is shown.
		/// </summary>
		/// <param name="ru"> The Update panel to remove </param>
		private void RemoveUpdate(ReviewUpdate ru)
		{
			updatepanel.Controls.Remove(ru);
			reviewlist.Remove(ru);
			ru.UpdateDetails.Type = UpdateDetails.ReviewType.PICKLIST;
			updatepanel.Height -= ru.Height;
			Height -= ru.Height;
			if(reviewlist.Count == 0)
				AddEmpty();
		}
		
		/// <summary>
		/// An event handler for a ReviewUpdate panel that removes it from the display
		/// back to the picklist and changes the type of the update.
		/// This is essentially the ReviewButton.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void ReviewButtonPressed(object sender, EventArgs args)
		{
			// The sender must be a button nested two levels inside a ReviewUpdate, or this cast
			// throws.
			ReviewUpdate ru = 
				(ReviewUpdate)((SUButton)sender).Parent.Parent;
			// The entry is removed and set back to PICKLIST before the handler runs, so the
			// handler sees the updated type.
			RemoveUpdate(ru);
			// Invoke runs the handler on the UI thread of the entry and passes it no arguments.
			ru.Invoke(reviewhandler);
		}

		/// <summary>
		/// Returns an array of Update bean objects that had been selected to review and install.
		/// Usually, this evaluates to get called on the OK Button Press.
		/// </summary>
		public Update[] UpdatesToInstall
		{
			get
			{
				// Both lists are rebuilt on every get from the current review entries, so a result
				// fetched before an entry was moved or deferred can be out of date.
				ProcessUpdatesToInstallDefer();
				return updatestoinstall;
			}
		}
		
		/// <summary>
		/// Returns an array of Update bean objects that had been selected to defer.
		/// Usually, this evaluates to get called on the OK Button Press.
		/// </summary>
		public Update[] UpdatesToDefer
		{
			get
			{
				ProcessUpdatesToInstallDefer();
				return updatestodefer;
			}
		}


		/// <summary>
		/// Returns the number of distinct Updates selected.
		/// Hiden updates are not covered.
		/// </summary>
		public int UpdatesCount
		{
			get
			{
				int count = 0;
				Update[] all = AllUpdates();
				if(all != null)
				{
					foreach(Update u in all)
					if(!u.Package.Hide)
					count ++;
				}
				return count;
			}
		}
		
		/// <summary>
		/// Returns the summed-up disk space needed by all the distinct selected updates.
		/// </summary>
		public long UpdatesSize
		{
			get
			{
				long size = 0;
				Update[] all = AllUpdates();
				if(all != null)
				{
					foreach(Update u in all)
					size += u.Package.DiskSpaceNeeded.Space;
				}
				return size;
			}
		}

		public UpdateDetails[] AllUpdateDetails
		{
			get { return updatedetails; }
		}

		public ReviewUpdate[] ReviewUpdatePanels
		{
			get { return (reviewlist.ToArray(typeof(ReviewUpdate)) as ReviewUpdate[]); }
		}

		private void ProcessUpdatesToInstallDefer()
		{
			ArrayList tinstall = new ArrayList();
			ArrayList tdefer = new ArrayList();
			
			foreach(ReviewUpdate ru in reviewlist)
			if(ru.UpdateDetails.Type.Equals(UpdateDetails.ReviewType.REVIEW))
			{
				foreach(Update u in ru.UpdateList)
				tinstall.Add(u);
			}
			else if(ru.UpdateDetails.Type.Equals(UpdateDetails.ReviewType.TODEFER))
			{
				foreach(Update u in ru.UpdateList)
				if(u.Status != UpdateStatus.DEFERRED)
				tdefer.Add(u);
			}
			
			tinstall = RemoveRepeat(tinstall);
			// Updates already in the install list are dropped from the defer list, so an update
			// shared by a deferred entry and a reviewed entry is installed, not deferred. This
			// check compares references, while RemoveRepeat above compares ToString, so equal-text
			// copies that are different objects both stay.
			tdefer = RemoveRepeat(RemoveRepeat(tdefer), tinstall);
			
			updatestoinstall = (Update[])tinstall.ToArray(typeof(Update));
			updatestodefer = (Update[])tdefer.ToArray(typeof(Update));
		}

		/// <summary>
		/// Used to get a list of all the distinct Updates held by
		/// the review panels.
		/// </summary>
		/// <returns> An Array of updates </returns>
		public Update[] AllUpdates()
		{
			ArrayList selectedUpdates = new ArrayList();
			
			// get all selected updates. there might be repeats in the entire array, we
			// need to take this out
			foreach(ReviewUpdate ru in reviewlist)
			foreach(Update u in ru.UpdateList)
			selectedUpdates.Add(u);
			
			// remove the ones repeated.
			return RemoveRepeat(selectedUpdates).ToArray(typeof(Update)) as Update[];
		}
		
		/// <summary>
		/// Takes out repeats from the ArrayList. Two elements are
		/// considered repeats when their string representations match.
		/// </summary>
		/// <param name="arr"> ArrayList of updates</param>
		/// <returns> the same ArrayList without repeats </returns>
		private ArrayList RemoveRepeat(ArrayList arr)
		{
			// The list passed in is changed in place and returned. The cost is quadratic in its
			// length, and an empty list comes back unchanged.
			for(int i=0; i<arr.Count; i++)
			{
				for(int j=i+1; j<arr.Count; j++)
				{
					if(arr[i].ToString() == arr[j].ToString())
					{
						// Stepping j back keeps the element that slid into slot j from being
						// skipped. For [a, b, a, a], both later copies of a are removed, which
						// leaves [a, b]. The first copy always survives, so order is kept.
						arr.RemoveAt(j);
						j--;
					}
				}
			}
			return arr;
		}

		/// <summary>
		/// Removes the elements found in list that already exist in other.
		/// </summary>
		/// <param name="list"></param>
		/// <param name="other"></param>
		/// <returns>
		/// ArrayList with elements containing the elements of list with repeats 
		/// from other taken out.
		/// </returns>
		private ArrayList RemoveRepeat(ArrayList list, ArrayList other)
		{
			for(int i=0; i<list.Count; i++)
			for(int j=0; j<other.Count; j++)
			if(list[i] == other[j])
			{
				// Stepping i back after RemoveAt makes the element that slid into slot i get
				// checked too, and the break stops comparing a removed element.
				list.RemoveAt(i);
				i--;
				break;
			}
			return list;
		}
	}
}

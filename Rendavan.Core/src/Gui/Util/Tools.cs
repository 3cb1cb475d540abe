///////////////////////////////////////////////////////////////////////////////
// Tools class
// Various tools.
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;
using System.Timers;

using Rendavan.Nls;
using Rendavan.Beans;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.FlowScreens;
using Rendavan.Util.Log;

namespace Rendavan.Gui.Util
{
	public class Tools
	{
		private static RendavanLogger rendavanLogger = RendavanLogger.Instance;
		
		//Splash stuff
		private const string SPLASH_PROC_NAME="rendavan.exe";
		/// <summary>
		/// The native function takes a process name and returns an int. KillSplash hands that
		/// result back unchanged.
		/// </summary>
		[DllImport("processtools.dll")]
		private static extern int KillProcess(string process);

		#region helper methods
		/// <summary>
		/// The thresholds are powers of 1024, and above the byte range the value gets two decimals
		/// in the current culture. For example, 1536 gives "1.50" with KILOBYTES_TEXT, and 1023
		/// gives "1023" with BYTES_TEXT.
		/// </summary>
		public static string GetByteSize(long size){
			string result = string.Empty;
			if(size < 1024){
				result = ResourceManager.GetString("BYTES_TEXT",""+size);
			}else if(size < 1024 * 1024){
				result = ResourceManager.GetString("KILOBYTES_TEXT",string.Format("{0:0.00}",(float)(size/1024.0)));
			}else if(size < 1024 * 1024 * 1024){
				result = ResourceManager.GetString("MEGABYTES_TEXT",string.Format("{0:0.00}",(float)(size/(1024.0*1024.0))));
			}else{
				result = ResourceManager.GetString("GIGABYTES_TEXT",string.Format("{0:0.00}",(float)(size/(1024.0*1024.0*1024.0))));
			}
			return result;
		}

		/// <summary>
		/// Only the height is fitted; the control's width is kept. Text is wrapped at a width that
		/// depends on the control type, and 10 px is added. For example, a measured height of 31.2
		/// gives 42.
		/// </summary>
		public static Size GetOptimumSize(Control c){
			Graphics g = c.CreateGraphics();

			SizeF size;
			if(c is NavigationItem){
				size = g.MeasureString(c.Text, c.Font, c.Width - 20);
			} else if(c is UserInfoItem){
				// A UserInfoItem has two columns, and the taller of the two wrapped texts sets the
				// height.
				size = g.MeasureString(c.Text, c.Font, ((UserInfoItem)c).StepWidth);
				SizeF status = g.MeasureString(((UserInfoItem)c).DescriptionText, c.Font, ((UserInfoItem)c).StatusWidth);
				if(status.Height > size.Height)
					size = status;
			} else {
				size = g.MeasureString(c.Text, c.Font, c.Width);
			}
			g.Dispose();
            		
			return new Size(c.Width,(int)Math.Ceiling(size.Height)+10);
		}

		/*Returns the minimum optimum size of Component TextLine depending on
		the clienth dimensions*/
		public static Size GetLineSize(Control c){
			// Text wraps at the working-area width less 200 px.
			Graphics g = c.CreateGraphics();
			SizeF size = new SizeF(0,0);
			if(c is SUComboBox){
				SUComboBox box = (SUComboBox)c;
				int mx=0;
				// Only the widest item counts. With an empty item list the size stays 0 by 0
				// before padding.
				foreach(string s in box.Items){ //find the longest item in ComboBox, so the whole listbox is displayed
					SizeF inner=g.MeasureString(s, c.Font, (SystemInformation.WorkingArea.Width)-200);
					if(inner.Width>mx){
						mx=(int)inner.Width;
						size=inner;
					}
				}
			}else{
				size = g.MeasureString(c.Text, c.Font, (SystemInformation.WorkingArea.Width)-200);
			}
			g.Dispose();

			int width = (int)Math.Ceiling(size.Width);
			int height = (int)Math.Ceiling(size.Height);

			// These controls get 30 px of width and 10 px of height for their chrome. A combo box
			// instead adds room for its scroll bar plus 5 px.
			if(c is NavigationItem || c is SUButton || c is SUCheckBox){
				width += 30;
				height += 10;
			} else if(c is SUComboBox) //Account for ComboBox stuff
				width += SystemInformation.VerticalScrollBarWidth + 5;

			return new Size(width,height);
		}

		/*Returns the minimum optimum size of Component TextLine depending on
		the clienth dimensions*/
		public static Size GetLineSize(string c, Font f){
			// A temporary label supplies a Graphics object to measure with. Both are disposed
			// before returning.
			SULabel label = new SULabel();
			Graphics g = label.CreateGraphics();
			SizeF size = g.MeasureString(c, f, (SystemInformation.WorkingArea.Width)-200);
			g.Dispose();
			label.Dispose();

			return new Size((int)Math.Ceiling(size.Width) + 30,(int)Math.Ceiling(size.Height) + 10);
		}

		/// <summary>
		/// Resizes the control to its optimum height at row y and returns how far to advance y. For
		/// example, a height of 42 with gap 6 returns 48.
		/// </summary>
		public static int ArrangeItem(Control c,int y, int gap){
			Size size = Tools.GetOptimumSize(c);
			
			c.Size = new Size(c.Size.Width,size.Height);
			c.Location = new Point(c.Location.X, y);
			
			return size.Height+gap;
		}

		public static Font PlainFont{
			get{
				// This returns the system menu font itself, not a copy.
				return SystemInformation.MenuFont;
			}
		}

		public static Font BoldFont{
			get{
				Font menufont = SystemInformation.MenuFont;
				// Each read builds a new Font, which the caller then owns and should dispose.
				return new Font(menufont.FontFamily, menufont.Size, FontStyle.Bold, menufont.Unit);
			}
		}

		public static Font UpdateFont{
			get{
				Font menufont = SystemInformation.MenuFont;
				// This is built the same way as BoldFont: a new bold copy of the menu font on
				// every read.
				return new Font(menufont.FontFamily, menufont.Size, FontStyle.Bold, menufont.Unit);
			}
		}

		//Parses an Update[] to obtain results information
		public static ResultsInfo ParseResults(Update[] updates,int hidden){
			// Counts skip packages marked Hide, but a hidden package that installed with an
			// Immediately reboot still sets reboot. Any other status is logged and not counted. A
			// null array gives all zeros, and hidden is passed through as given.
			int installed=0, failed=0, deferred=0;
            bool reboot = false;

			if (updates!=null)
			{
				foreach(Update update in updates){
					if(update.Status.Equals(UpdateStatus.INSTALL_SUCCESSFUL))
                    {
						if(!update.Package.Hide) installed++;
                        if (update.Package.Reboot != null && update.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.Immediately) reboot = true;
                    }
					else if(update.Status.Equals(UpdateStatus.INSTALL_FAILED))
					{
						if(!update.Package.Hide) failed++;
					}
					else if(update.Status.Equals(UpdateStatus.DEFERRED))
					{
						if(!update.Package.Hide) deferred++;
					}
					else
                        RendavanLogger.Instance.Severe("Update status NOT expected at this point: " + update.Status.ToString());
				}
			}
			else
				RendavanLogger.Instance.Severe("Error parsing a null Updates[] reference.");

			return new ResultsInfo(installed,failed,deferred,hidden,reboot);
		}

		public enum YesNo {YES, NO}
		/// <summary>
		/// Case is ignored, so "yes" gives true. "no", null and unknown text give false, but since
		/// Enum.Parse accepts digits, "0" gives YES and so true.
		/// </summary>
		public static bool ParseTrueFalse(string text){
			bool result=false;
			try
			{
				YesNo c = (YesNo )System.Enum.Parse(typeof(YesNo),text,true);
				if (c.Equals(YesNo.YES)) result=true;
			}
			catch(Exception)
			{
				RendavanLogger.Instance.Fine("Error parsing a [YesNo] reference: "+text);
				result=false;
			}
			return result;
		}

		/// <summary>
		/// When one argument is null, the other array itself is returned, not a copy. When both are
		/// null, the result is an empty array. Otherwise a new array holds first's items, then
		/// second's. For example, lengths 2 and 3 give 5.
		/// </summary>
		public static Update[] JoinLists(Update[] first, Update[] second){
			Update[] joined;
			int size=0;
			
			if (first == null)
				if (second == null)  joined = new Update[size];
				else joined = second;
			else
			{
				size += first.Length;
				if (second == null)  joined = first;
				else
				{
					size += second.Length;
					joined = new Update[size];

					for(int k = 0; k < first.Length; k++)
						joined[k] = first[k];
					for(int k = 0; k < second.Length; k++)
						joined[first.Length + k] = second[k];
				}
			}
			return joined;
		}

		/// <summary>
		/// This follows the same null and ordering rules as the Update overload.
		/// </summary>
		public static UpdateDetails[] JoinLists(UpdateDetails[] first, UpdateDetails[] second){
			UpdateDetails[] joined;
			int size=0;
			
			if (first == null)
				if (second == null)  joined = new UpdateDetails[size];
				else joined = second;
			else
			{
				size += first.Length;
				if (second == null)  joined = first;
				else
				{
					size += second.Length;
					joined = new UpdateDetails[size];

					for(int k = 0; k < first.Length; k++)
						joined[k] = first[k];
					for(int k = 0; k < second.Length; k++)
						joined[first.Length + k] = second[k];
				}
			}
			return joined;
		}
		#endregion

		#region system

		public enum Vendor
		{
			/// <summary>
			/// INVALID comes first, so it is also the default value, 0.
			/// </summary>
			INVALID,EVRITRA,THINK
		}
		public enum SchedulerLockOption
		{
			SHOW,HIDE,DISABLE
		}
		
		public static Tools.Vendor SystemVendor{

			get{
                Vendor v = Vendor.INVALID;
                // The match is exact and case-sensitive, so "Think" resolves to INVALID. Each read
                // logs the result at warning level.
                switch (Rendavan.Environment.EnvironmentManager.Instance.Vendor)
                {
                    case "EVRITRA": v = Vendor.EVRITRA; break;
                    case "THINK": v = Vendor.THINK; break;
                    default: v = Vendor.INVALID; break;
                }

                rendavanLogger.Warning("The vendor was resolved to " + v.ToString());
                return v;
            }
        }

		public static int KillSplash(){
			// Passes the fixed process name to the native call.
			return KillProcess(SPLASH_PROC_NAME);
		}
		#endregion
	}
}

///////////////////////////////////////////////////////////////////////////////
//
//    ResourceManager class
//    Used for accessing images, icons, strings and colors
//
///////////////////////////////////////////////////////////////////////////////

using System;
using System.Drawing;
using System.Text;
using System.Resources;
using System.Reflection;

using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Windows.Forms;
using Rendavan.Nls;
using Rendavan.Environment;
using Rendavan.Util.Log;


using Rendavan.Beans;


namespace Rendavan.Gui.Util
{
	/// <summary>
	/// Summary description for ResourceManager.
	/// </summary>
	public class ResourceManager
	{
		/// <summary>
		/// Skins select branded resources; EVRITRA picks the "L"-prefixed images and different
		/// texts and colours, and every other value falls back to the default branding.
		/// </summary>
		public enum DualSkins
		{
			EVRITRA,
			THINK,
			OTHER
		}

        /// <summary>
        /// Shared by every text accessor below and null until the Nls setter runs, so GetString,
        /// GetNTString, ProductName and the welcome, license and help texts throw
        /// NullReferenceException if read before then.
        /// </summary>
        private static Rendavan.Nls.NlsResources nls;
		/// <summary>
		/// Enum.Parse ignores case here, so "evritra" or "Think" both match. A null, empty or
		/// unknown name throws, and the catch logs it and returns THINK.
		/// </summary>
		private static ResourceManager.DualSkins ParseRegistryVendor(string vendor)
		{
			ResourceManager.DualSkins skin;

			try
			{
				skin = (ResourceManager.DualSkins )System.Enum.Parse(typeof(ResourceManager.DualSkins),vendor,true);
			}
			catch (Exception e)
			{
				RendavanLogger.Instance.Info("Error parsing DualSkins property. Will use a Think skin.", e);
				skin=ResourceManager.DualSkins.THINK;
			}

			return skin;
		}

		/// <summary>
		/// Write-only and static, so the last value assigned serves every caller in the process.
		/// </summary>
		public static Rendavan.Nls.NlsResources Nls{
			set{nls=value;}
		}

		/// <summary>
		/// Looks the key up in the translated table and passes the wildcards along with it.
		/// Tools.GetByteSize passes one wildcard, the number text, with keys such as "BYTES_TEXT".
		/// </summary>
		public static string GetString(string str, params string[] wildcards) 
		{
			
			return nls.TranslatedStrings.GetString(str, wildcards);
		}
		/// <summary>
		/// Reads from the untranslated table, the same table that ProductName uses. No wildcards
		/// are taken.
		/// </summary>
		public static string GetNTString(string str)
		{
			return nls.NoTranslatedStrings.GetString(str);
		}
		/// <summary>
		/// Every skinned getter tests only for EVRITRA, so THINK and OTHER give the same images,
		/// colours and product name. The value stays THINK until this setter runs.
		/// </summary>
		public static ResourceManager.DualSkins Skin{
			set{dualskins=value;}
		}

        private static IWin32Window mainframe;
        /// <summary>
        /// Plain static holder; it returns null until something assigns it.
        /// </summary>
        public static IWin32Window MainFrame { get { return mainframe; } set { mainframe = value; } }

		//dynamic text strings (don't belong to NlsResources):
        public static string WelcomeText { get { return nls.WelcomeText; } }
        public static string WelcomeTextNoScheduler { get { return nls.WelcomeTextNoScheduler; } }
        public static string LicenseNotice { get { return nls.License; } }
        public static string HelpOnline { get { return nls.Help; } }

        /// <summary>
        /// Under EVRITRA the name comes from the untranslated key "SYSTEM_UPDATE_TEXT"; under any
        /// other skin it comes from "PRODUCT_NAME_TEXT".
        /// </summary>
        public static string ProductName { get { if (dualskins.Equals(DualSkins.EVRITRA)) return nls.NoTranslatedStrings.GetString("SYSTEM_UPDATE_TEXT"); else return nls.NoTranslatedStrings.GetString("PRODUCT_NAME_TEXT"); } }

		/// <summary>
		/// Reads the resources named "Images" from the assembly this class is compiled into. Each
		/// image getter below asks it again on every call and casts the result. Static initializers
		/// run in textual order, so this field is ready once the class is first touched.
		/// </summary>
		private static System.Resources.ResourceManager rm = new System.Resources.ResourceManager("Images", Assembly.GetExecutingAssembly());
		/// <summary>
		/// The default skin, kept until Skin is set.
		/// </summary>
		private static ResourceManager.DualSkins dualskins = ResourceManager.DualSkins.THINK;

        //Images
        public static Image ProcessingStatus { get { return (Image)rm.GetObject("PROCESSINGSTATUS"); } }
        /// <summary>
        /// The status images are not skinned, so every skin reads the same resource name.
        /// </summary>
        public static Image DoneStatus { get { return (Image)rm.GetObject("DONESTATUS"); } }
        public static Image FailedStatus { get { return (Image)rm.GetObject("FAILEDSTATUS"); } }
        public static Image CancelingStatus { get { return (Image)rm.GetObject("CANCELINGSTATUS"); } }
        public static Image ClosingStatus { get { return (Image)rm.GetObject("CLOSINGSTATUS"); } }
        /// <summary>
        /// Each skinned image loads the "L"-prefixed resource under EVRITRA, so both variants must
        /// exist in the resource file.
        /// </summary>
        public static Image About { get { if (dualskins.Equals(DualSkins.EVRITRA)) return (Image)rm.GetObject("LABOUT"); else return (Image)rm.GetObject("ABOUT"); } }
        public static Image Splash { get { if (dualskins.Equals(DualSkins.EVRITRA)) return (Image)rm.GetObject("LSPLASH"); else return (Image)rm.GetObject("SPLASH"); } }
        public static Image Background { get { if (dualskins.Equals(DualSkins.EVRITRA)) return (Image)rm.GetObject("LBACKGROUND"); else return (Image)rm.GetObject("BACKGROUND"); } }
        /// <summary>
        /// The cast is to Icon, not Image, so both "LICON" and "ICON" must be stored as icons or
        /// the cast throws.
        /// </summary>
        public static Icon Icon { get { if (dualskins.Equals(DualSkins.EVRITRA)) return (Icon)rm.GetObject("LICON"); else return (Icon)rm.GetObject("ICON"); } }
        public static Image Masthead { get { if (dualskins.Equals(DualSkins.EVRITRA)) return (Image)rm.GetObject("LMASTHEAD"); else return (Image)rm.GetObject("MASTHEAD"); } }
        /// <summary>
        /// The images from here down are not skinned.
        /// </summary>
        public static Image Bullet { get { return (Image)rm.GetObject("BULLET"); } }
        public static Image Help { get { return (Image)rm.GetObject("HELP"); } }
        public static Image Expand { get { return (Image)rm.GetObject("EXPAND"); } }
        public static Image Collapse { get { return (Image)rm.GetObject("COLLAPSE"); } }

        public static Image Processing { get { return (Image)rm.GetObject("PROCESSING"); } }
        public static Image Sending { get { return (Image)rm.GetObject("SENDING"); } }
        public static Image Downloading { get { return (Image)rm.GetObject("DOWNLOADING"); } }
        public static Image Installing { get { return (Image)rm.GetObject("INSTALLING"); } }

        public static Image Minus { get { return (Image)rm.GetObject("MINUS"); } }
        public static Image Plus { get { return (Image)rm.GetObject("PLUS"); } }
		public static Image ExtraPadded { get { return (Image)rm.GetObject("EXTRAPADDED"); } }
		public static Image Extra { get { return (Image)rm.GetObject("EXTRA"); } }
		
		public static Image HorizontalBackground { get { return (Image)rm.GetObject("HORIZONTALBACKGROUND"); } }
		public static Image VerticalBackground { get { return (Image)rm.GetObject("VERTICALBACKGROUND"); } }
		
		public static Image DefaultExtrasImage { get { return (Image)rm.GetObject("DEFAULTEXTRASIMAGE"); } }
		public static Image DefaultBillboard { get { return (Image)rm.GetObject("DEFBILLBOARD");} }

        //Colors
        public static Color MastheadForeColor { get { return Color.White; } }
        /// <summary>
        /// Under EVRITRA this returns the opaque grey RGB 88, 89, 91; under any other skin it
        /// returns black. The fore colour stays white either way.
        /// </summary>
        public static Color MastheadBackColor { get { if (dualskins.Equals(DualSkins.EVRITRA)) return Color.FromArgb(88, 89, 91); else return Color.Black; } }
        /// <summary>
        /// The filled progress balls are dark orange under EVRITRA and red otherwise. The empty and
        /// border colours do not depend on the skin.
        /// </summary>
        public static Color ProgressBallsFillColor { get { if (dualskins.Equals(DualSkins.EVRITRA)) return Color.DarkOrange; else return Color.Red; } }
        public static Color ProgressBallsEmptyColor { get { return Color.White; } }
        public static Color ProgressBallsBorderColor { get { return Color.Gray; } }
	}
}

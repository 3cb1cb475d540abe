using System;

namespace Rendavan.Beans
{
	/// <summary>This class represents system related environment values.</summary>
	public class SystemProperties
	{
		public SystemProperties()
		{
		}

		/// <summary>
		/// These are plain holders; all three stay null until set.
		/// </summary>
		private	string os = null;
		private	string osLanguage = null;
		private	string mtm = null;	
		
		/// <summary>Gets or sets the Operation System (Windows 2000, 98, NT, etc)</summary>
		public String Os
		{
			get{ return os;}
			set{ os = value;}
		}
		
		/// <summary>Gets or sets the Operation System Language</summary>
		public String OsLanguage
		{
			get{ return osLanguage;}
			set{ osLanguage = value;}
		}
		
		/// <summary>Gets or sets the Machine type model</summary>
		public String Mtm
		{
			get{ return mtm;}
			set{ mtm = value;}
		}
	}
}

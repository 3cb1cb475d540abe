/*
 * Reads a version string from one of three sources: a registry value under a key path, the product
 * version stored in a file, or the driver version of a plug-and-play device found by its hardware
 * ID. The registry and file readers append to a StringBuilder that the caller supplies, so the
 * caller must clear it between calls; the device reader replaces its contents instead. Each reader
 * returns true only when it produced a version. The registry and file readers take a
 * wowRedirection flag, and passing false makes a 32-bit process on 64-bit Windows read the native
 * 64-bit registry view or file system. Main runs a set of sample lookups and writes their results
 * out.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Rendavan.Util.Log;
namespace Rendavan.Util
{
	public class VersionUtilities
	{
		#region check version
		/// <summary>
		/// These are the predefined Win32 root key handles; TransferKeyName maps the root name at
		/// the start of a key path to one of them.
		/// </summary>
		private static readonly UIntPtr  HKEY_CLASSES_ROOT    = (UIntPtr)0x80000000;
		private static readonly UIntPtr  HKEY_CURRENT_USER    = (UIntPtr)0x80000001;
		private static readonly UIntPtr  HKEY_LOCAL_MACHINE   = (UIntPtr)0x80000002;
		private static readonly UIntPtr  HKEY_USERS           = (UIntPtr)0x80000003;
		private static readonly UIntPtr  HKEY_CURRENT_CONFIG  = (UIntPtr)0x80000005;

		/// <summary>
		/// This is the access mask for RegOpenKeyEx. KEY_WOW64_64KEY is ORed in when redirection is
		/// off, so a 32-bit process opens the 64-bit registry view.
		/// </summary>
		private static readonly int      KEY_QUERY_VALUE      = 1;
		private static readonly int      KEY_WOW64_64KEY      = 0x0100;

		[DllImport("Advapi32.dll" , SetLastError=true, CharSet = CharSet.Auto) ]
		private static extern uint RegOpenKeyEx( UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult );

		[DllImport("Advapi32.dll", SetLastError=true, CharSet = CharSet.Auto) ]
		private static extern uint RegCloseKey( IntPtr hKey );

		[DllImport("Advapi32.dll", SetLastError=true, CharSet = CharSet.Auto)]
		private static extern uint RegQueryValueEx( IntPtr hKey, string lpValueName, uint lpReserved, ref uint lpType, byte[] lpData, ref int lpcbData );

		/// <summary>
		/// These functions change WOW64 file system redirection for the calling thread only;
		/// GetVersionByFile uses them as a pair.
		/// </summary>
		[DllImport( "Kernel32.dll", SetLastError=true, CharSet = CharSet.Auto ) ]
		public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

		[DllImport("Kernel32.dll", SetLastError=true, CharSet = CharSet.Auto )]
		public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

		/// <summary>
		/// These are the type codes that RegQueryValueEx returns in lpType; UNKNOWN marks a failed
		/// open or query.
		/// </summary>
		private enum RegType
		{
			STRING      = 1,        // A null-terminated string
			BYTEARRAY   = 3,        // Binary data in any form
			INT32       = 4,        // A 32-bit number
			STRINGARRAY = 7,        // Null-terminated strings
			UNKNOWN     = 1000
		}

		private static RendavanLogger logger = RendavanLogger.Instance;
		/// <summary>
		/// Maps a root key name to its handle, matching it exactly and with case. Any other name,
		/// including a lowercase spelling, falls back to HKEY_LOCAL_MACHINE.
		/// </summary>
		private static UIntPtr TransferKeyName(string keyName)
		{
			switch(keyName)
			{
				case "HKEY_CLASSES_ROOT":
					return HKEY_CLASSES_ROOT;
				case "HKEY_CURRENT_USER":
					return HKEY_CURRENT_USER;
				case "HKEY_LOCAL_MACHINE":
					return HKEY_LOCAL_MACHINE;
				case "HKEY_USERS":
					return HKEY_USERS;
				case "HKEY_CURRENT_CONFIG":
					return HKEY_CURRENT_CONFIG;
			}
			return HKEY_LOCAL_MACHINE;
		}

		/// <summary>
		/// Opens the subkey with the same access mask the caller will use and asks RegQueryValueEx
		/// for the value's type, also reading up to 256 bytes of data that are then thrown away. A
		/// missing key or value, or data longer than the buffer, gives UNKNOWN. Once the key is
		/// open, its handle is closed in finally.
		/// </summary>
		private static RegType GetRegValueType(string keyName, string subKeyName, string valueName,bool wowRedirection)
		{
			byte[] buff = new byte[0x100];
			uint lpType =0;
			int iBuffLen = buff.Length;
			UIntPtr hOpenedKey = TransferKeyName( keyName );
			IntPtr hKey = IntPtr.Zero;
			int samDesired = KEY_QUERY_VALUE;
		
			logger.Info("samDesired: KEY_QUERY_VALUE");
			if(!wowRedirection)
			{
				samDesired = KEY_QUERY_VALUE | KEY_WOW64_64KEY;
				logger.Info("samDesired: KEY_QUERY_VALUE | KEY_WOW64_64KEY");
			}
			if(RegOpenKeyEx( hOpenedKey, subKeyName, 0, samDesired, out hKey) == 0x00)
			{
				try
				{
					if ( RegQueryValueEx( hKey, valueName, 0, ref lpType, buff, ref iBuffLen ) == 0x00)
					{
						// The type code is parsed from its decimal text, so 1 becomes STRING; a
						// code with no enum member is kept as its number rather than rejected.
						RegType wType = (RegType)System.Enum.Parse(typeof(RegType), lpType.ToString(), true);
						logger.Warning("Registry value type: " + lpType.ToString());
						return wType;
					}
				}
				catch (Exception e)
				{
					// If the query throws, the exception is logged and the method falls through to
					// return UNKNOWN.
					logger.Severe("RegQueryValueExA exception: " + e.Message);
				}
				finally
				{
					RegCloseKey( hKey );
				}
			}
			return RegType.UNKNOWN;
		}

		/// <summary>
		/// Splits a full path into its root and subkey, opens the subkey, and appends the value's
		/// data decoded as UTF-16 with NUL characters trimmed. Returns false, leaving result
		/// untouched, for a null or empty path, a missing key or value, or data over 256 bytes.
		/// </summary>
		public static bool GetVersionByReg(string keyName, string valueName,bool wowRedirection, StringBuilder result )
		{
			if(keyName == null || keyName.Length == 0)
				return false;

			string subKeyName = null;
			byte[] data = new byte[0];
			byte[] buff = new byte[0x100];
			RegType regType = RegType.UNKNOWN;
			int iBuffLen = buff.Length;
			bool returnValue = false;

			// The path needs at least one backslash; without one, the Substring arguments run past
			// the end of the string and an ArgumentOutOfRangeException leaves the method.
			string[] split = keyName.Trim().Split(new char[]{'\\'});
			// For example, HKEY_LOCAL_MACHINE\SOFTWARE\test is 32 characters with an 18-character
			// root, so this is Substring(19, 13), which gives SOFTWARE\test.
			subKeyName = keyName.Substring(split[0].Length+1, keyName.Length-split[0].Length-1);
			keyName = split[0];
			UIntPtr hOpenedKey = TransferKeyName( keyName );
			IntPtr hKey = IntPtr.Zero;
			int samDesired = KEY_QUERY_VALUE;

			logger.Info("samDesired: KEY_QUERY_VALUE");
			if(!wowRedirection)
			{
				samDesired = KEY_QUERY_VALUE | KEY_WOW64_64KEY;
				logger.Info("samDesired: KEY_QUERY_VALUE | KEY_WOW64_64KEY");
			}
			// The type is looked up first with a separate open and query; its code starts out in
			// lpType, and RegQueryValueEx below then writes the stored type over it.
			regType = GetRegValueType(keyName, subKeyName, valueName,wowRedirection);		
			uint lpType = (uint)regType;

			if( RegOpenKeyEx( hOpenedKey, subKeyName, 0, samDesired, out hKey ) == 0x00 )
			{
				try
				{
					// iBuffLen goes in as the buffer size and comes back as the number of bytes
					// written, which sets the size of the copy below.
					if ( RegQueryValueEx( hKey, valueName, 0, ref lpType, buff, ref iBuffLen ) == 0x00)
					{
						data = new byte[iBuffLen];
						Array.Copy(buff,0,data,0,iBuffLen);
						// The bytes are read as UTF-16 whatever the value type. For example, the
						// string value 1.0 is stored as 8 bytes including its terminator, which
						// decodes to 1.0 plus one NUL and is trimmed to 1.0.
						result.Append(System.Text.Encoding.Unicode.GetString(data).Trim(new char[]{'\0'}));
						returnValue = true;
					}
					else
						data = null;
				}
				catch (Exception e)
				{
					returnValue = false;
					logger.Warning("RegQueryValueExA exception: " + e.Message);
				}
				finally
				{
					RegCloseKey( hKey );
				}
			}
			return returnValue;
		}
		#endregion check version

		#region check version from file
		/// <summary>
		/// This is a native 64-bit file time in two halves. It is here only so that SP_DRVINFO_DATA
		/// has the right size and field offsets; its halves are never read.
		/// </summary>
		public struct FILETIME
		{
			private UInt32 dwLowDateTime;
			private UInt32 dwHighDateTime;
		}	
	
		/// <summary>
		/// Appends the file's product version as major.minor.build.private, so parts 5, 1, 2600 and
		/// 0 give 5.1.2600.0. With wowRedirection false it first turns off WOW64 file system
		/// redirection on this thread, so a 32-bit process sees the real system32. Any exception,
		/// such as a missing file, is logged and the method returns false.
		/// </summary>
		public static bool GetVersionByFile(bool wowRedirection ,string fileName, StringBuilder version)
		{
			bool  result = true ;
			IntPtr oldvalue = new IntPtr();
			bool  redirected = false;
			try
			{
				if(!wowRedirection)
				{
					Wow64DisableWow64FsRedirection(ref oldvalue);
					// Records that this call changed redirection, so the finally block reverts it
					// using the saved oldvalue.
					redirected = true;
				}
				
				FileVersionInfo VersionInfo = FileVersionInfo.GetVersionInfo(fileName);
				version.Append(VersionInfo.ProductMajorPart.ToString()+".");
				version.Append(VersionInfo.ProductMinorPart.ToString()+".");
				version.Append(VersionInfo.ProductBuildPart.ToString()+".");
				version.Append(VersionInfo.ProductPrivatePart.ToString());
			}
			catch(Exception e)
			{
				logger.Severe("GetVersionByFile failed ", e);
				result = false;
			}
			finally
			{
				// Redirection is restored only if this call turned it off, also when reading failed.
				if (redirected)
					Wow64RevertWow64FsRedirection(oldvalue);
			}
			return result;
		}
		#endregion
		
		#region check version from inf file
		/// <summary>
		/// These setupapi imports let GetVersionByPnPID list devices and their compatible drivers.
		/// </summary>
		[DllImport ("setupapi.dll", SetLastError=true , CharSet = CharSet.Unicode)]
		public static extern IntPtr SetupDiGetClassDevs (ref Guid ClassGuid, string Enumerator, IntPtr hwndParent, uint Flags);

		[DllImport ("setupapi.dll",SetLastError=true , CharSet = CharSet.Unicode)]		 
		public static extern bool SetupDiEnumDeviceInfo (IntPtr DeviceInfoSet , uint MemberIndex , out SP_DEVINFO_DATA DeviceInfoData);

		[DllImport ("setupapi.dll", SetLastError=true , CharSet = CharSet.Auto)]
		public static extern bool SetupDiGetDeviceRegistryProperty(
			IntPtr DeviceInfoSet,
			ref SP_DEVINFO_DATA DeviceInfoData,
			uint Property,			 
			out uint PropertyRegDataType,
			StringBuilder PropertyBuffer,
			uint PropertyBufferSize,
			out uint RequiredSize
			);

		[DllImport ("setupapi.dll", SetLastError=true , CharSet = CharSet.Unicode)]
		public static extern bool SetupDiBuildDriverInfoList (
			IntPtr DeviceInfoSet , 
			ref SP_DEVINFO_DATA DeviceInfoData ,
			uint DriverType);

		[DllImport ("setupapi.dll", SetLastError=true , CharSet=CharSet.Unicode)]		
		public static extern bool SetupDiEnumDriverInfo (
			IntPtr DeviceInfoSet , 
			ref SP_DEVINFO_DATA DeviceInfoData ,
			uint DriverType , 
			uint MemberIndex , 
			ref SP_DRVINFO_DATA DriverInfoData);

		[DllImport("setupapi.dll", SetLastError=true, CharSet = CharSet.Unicode)]		 
		public static extern bool SetupDiDestroyDriverInfoList (
			IntPtr DeviceInfoSet,
			ref SP_DEVINFO_DATA DeviceInfoData,
			uint DriverType);

		[DllImport ("setupapi.dll",SetLastError=true, CharSet = CharSet.Unicode)]		 
		public static extern bool SetupDiDestroyDeviceInfoList (IntPtr DeviceInfoSet);

		/// <summary>
		/// With DIGCF_ALLCLASSES, devices of every setup class are listed, so the empty class GUID
		/// is not used as a filter. SPDRP_HARDWAREID selects the hardware ID property, and
		/// SPDIT_COMPATDRIVER selects the compatible-driver list.
		/// </summary>
		const uint DIGCF_ALLCLASSES = 4;
		const long INVALID_HANDLE_VALUE = -1L;
		const uint SPDRP_HARDWAREID = 1;
		const uint SPDIT_COMPATDRIVER = 2;

		/// <summary>
		/// cbSize must be set to Marshal.SizeOf of this layout before the struct is passed in,
		/// because setupapi checks it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4,CharSet=CharSet.Unicode)]
		public struct SP_DEVINFO_DATA
		{
			public uint cbSize;
			public Guid ClassGuid;
			public uint DevInst;
			public IntPtr Reserved;
		}

		/// <summary>
		/// The three strings are fixed inline buffers of 256 characters each, so the marshalled
		/// size matches the native structure. DriverVersion packs four 16-bit fields with the high
		/// word first.
		/// </summary>
		[StructLayout (LayoutKind.Sequential , Pack=4 , CharSet = CharSet.Unicode)]
		public struct SP_DRVINFO_DATA
		{
			public uint cbSize;
			public uint DriverType;
			public IntPtr Reserved;

			[MarshalAs (UnmanagedType.ByValTStr , SizeConst= 256)]
			public string Description;

			[MarshalAs (UnmanagedType.ByValTStr , SizeConst = 256 )]
			public string MfgName;

			[MarshalAs (UnmanagedType.ByValTStr , SizeConst = 256 )]
			public string ProviderName;

			public FILETIME DriverDate;
			public UInt64 DriverVersion;
		}

		/// <summary>
		/// Formats a packed version by taking 16 bits at shifts of 48, 32, 16 and 0 and joining
		/// them with dots, so 0x0006000100020003 becomes 6.1.2.3.
		/// </summary>
		private static StringBuilder UInt64ToString(UInt64 num)
		{
			UInt64 mask = 0xFFFF;
			StringBuilder s = new StringBuilder();

			for( int i = 48; i >= 0 ; i -= 16)
			{
				UInt64 n = 0 ;
				n = (num >> i) & mask;
				s.Append(n);
				if (i > 0)
					s.Append(".");			
			}

			return s;
		}

		/// <summary>
		/// Goes through every device the setup API lists and reads the first hardware ID of each.
		/// For IDs that match pnpID with case, it builds the compatible-driver list and writes each
		/// driver's version into version, replacing what was there. It returns true if at least one
		/// driver was found, and returns false at once if the device set is invalid.
		/// </summary>
		public static bool GetVersionByPnPID(string pnpID , StringBuilder version)
		{
			Guid guid;
			guid = new Guid();
			guid = Guid.Empty;
			bool result = false;
            IntPtr hDeviceInfoSet = SetupDiGetClassDevs( ref guid , null , IntPtr.Zero , DIGCF_ALLCLASSES );     
			
			// Casting the IntPtr to long gives -1 for a failed handle whatever the pointer size.
			if( (long) hDeviceInfoSet == INVALID_HANDLE_VALUE)
				return false;

			SP_DEVINFO_DATA DeviceInfoData =new SP_DEVINFO_DATA();
			DeviceInfoData.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(
				typeof(SP_DEVINFO_DATA));
			
            // The loop stops at the first index with no device; SetupDiEnumDeviceInfo fills
            // DeviceInfoData for each index it finds.
            for (uint i = 0 ; SetupDiEnumDeviceInfo( hDeviceInfoSet , i , out DeviceInfoData) ;i++ )
			{				
				uint PropertyRegDataType = 0;
				uint PropertyBufferSize = 1024 ;//buffer length in bytes.
				StringBuilder PropertyBuffer = new StringBuilder((int)PropertyBufferSize);
				uint RequiredSize = 0;
				// Devices whose hardware ID can't be read, or is longer than the 1024-byte buffer,
				// are skipped.
				if (! SetupDiGetDeviceRegistryProperty(
					hDeviceInfoSet ,
					ref DeviceInfoData , 
					SPDRP_HARDWAREID,
					out PropertyRegDataType,
					PropertyBuffer,
					PropertyBufferSize,
					out RequiredSize) )
				{
					continue;
				}

				string regPnPID = PropertyBuffer.ToString();
				// The scan goes on after a match, so a later device with the same ID replaces the
				// version.
				if ( regPnPID.CompareTo(pnpID) == 0 ) 
				{   
					// If the driver list can't be built, the whole search ends with false, even
					// when an earlier device already set version.
					if (!SetupDiBuildDriverInfoList( 
							hDeviceInfoSet , 
							ref DeviceInfoData,							 
							SPDIT_COMPATDRIVER)) 
					{					
						SetupDiDestroyDriverInfoList(
							hDeviceInfoSet ,
							ref DeviceInfoData , 
							SPDIT_COMPATDRIVER);
						SetupDiDestroyDeviceInfoList(hDeviceInfoSet);
						return false;
					}

					SP_DRVINFO_DATA DriverInfoData = new SP_DRVINFO_DATA();
					// cbSize must equal this struct's marshalled size, or SetupDiEnumDriverInfo
					// rejects the struct.
					DriverInfoData.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(SP_DRVINFO_DATA));
					for( uint j = 0 ; SetupDiEnumDriverInfo( 
						 hDeviceInfoSet ,
						 ref DeviceInfoData ,
						 SPDIT_COMPATDRIVER , 
						 j , 
						 ref DriverInfoData); j++)
					{
						// Each driver writes over the builder, so the version left behind belongs
						// to the last driver listed.
						version.Remove(0, version.Length);
						version.Append(UInt64ToString(DriverInfoData.DriverVersion));
						result = true;
					}
				}
			}

			// This point is reached after every device has been checked; result stays false if no
			// device matched or no match had a compatible driver.
			SetupDiDestroyDeviceInfoList(
				hDeviceInfoSet
				);
			return result;
		}

		#endregion

		#region test
		/// <summary>
		/// These are console helpers for manual runs: WL formats text with args, RL waits for a
		/// line, and Break triggers a debugger break.
		/// </summary>
		private static void WL(object text, params object[] args)
		{
			System.Console.WriteLine(text.ToString(), args);
		}

		private static void RL()
		{
			System.Console.ReadLine();
		}

		private static void Break()
		{
			System.Diagnostics.Debugger.Break();
		}

		/// <summary>
		/// Writes three lines through one MultiWriter opened on three file names, then closes it.
		/// </summary>
		private static void TestMultiWriter()
		{
			string[] files = new string[]{"a.txt", "b.txt", "c.txt"};
			MultiWriter w = new MultiWriter(files, true);
			w.WriteLine("First Line");
			w.WriteLine("Second Line");
			w.WriteLine("Third Line");
			w.Close();
		}

		/// <summary>
		/// Runs twelve sample lookups in order: four registry cases, five file cases and three
		/// device cases. Each case's path and any version found are written through the MultiWriter
		/// opened on debug.txt. strVersion is cleared after each case because the registry and file
		/// readers append to it.
		/// </summary>
		public static void Main()
		{
			MultiWriter w = new MultiWriter(new String[]{"debug.txt"}, true);

			bool wowRedirection = false;
			string keyName = null ,valueName = null ,fileName = null , pnpId = null;
			StringBuilder strVersion = new StringBuilder();
			strVersion.Remove(0, strVersion.Length);


			///////////////////////////////////////////////////////////////////////////////
			//Test Cases for GetVersionByReg
			///////////////////////////////////////////////////////////////////////////////
	
			//Case 1:  wrong registry key is entered
			keyName = (@"HKEY_LOCAL_MACHINE\SOFTWARE\test");
			valueName = "Version";
			// Passing false ORs in KEY_WOW64_64KEY, so this case reads the 64-bit registry view.
			wowRedirection = false;
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 1"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The Registry Key is: " , keyName));
			w.WriteLine(String.Format("{0, -25}{1}" , "The ValueName is: " , valueName));
			if(VersionUtilities.GetVersionByReg(keyName , valueName , wowRedirection , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			// The trailing newline leaves a blank line between case blocks.
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			//Case 2:  Use system Update
			keyName = (@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\System Update");
			valueName = "Version";
			// Passing true keeps the running process's default registry view.
			wowRedirection = true;
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 2"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The Registry Key is: " , keyName));
			w.WriteLine(String.Format("{0, -25}{1}" , "The ValueName is: " , valueName));
			if(VersionUtilities.GetVersionByReg(keyName , valueName , wowRedirection , strVersion ))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			//Case 3:  Use the Software->InterVideo
			keyName = (@"HKEY_CURRENT_USER\Software\InterVideo\WinDVD4");
			valueName = "Version";
			wowRedirection = true;
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 3"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The Registry Key is: " , keyName));
			w.WriteLine(String.Format("{0, -25}{1}" , "The ValueName is: " , valueName));
			if(VersionUtilities.GetVersionByReg(keyName , valueName , wowRedirection , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);

			//Case 4:  Use the Software->Lotus
			keyName = @"HKEY_CURRENT_USER\Software\Lotus\Notes\Installer";
			valueName = "NotesVersion";
			wowRedirection = true;
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 4"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The Registry Key is: " , keyName));
			w.WriteLine(String.Format("{0, -25}{1}" , "The ValueName is: " , valueName));
			if(VersionUtilities.GetVersionByReg(keyName , valueName , wowRedirection , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			///////////////////////////////////////////////////////////////////////////////
			//Test cases for GetVersionByFile
			///////////////////////////////////////////////////////////////////////////////

			//Case 5:  Load a rendavan file
			wowRedirection = true;
			fileName = (@"C:\Program Files (X86)\Lenovo\System Update\tvsukernel.exe");
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 5"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The File Path is: " , fileName));
			if(VersionUtilities.GetVersionByFile( wowRedirection , fileName , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			//Case 6
			wowRedirection = false;
			fileName = (@"C:\WINDOWS\system32\drivers\afd.sys");
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 6"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The File Path is: " , fileName));
			if(VersionUtilities.GetVersionByFile( wowRedirection , fileName , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			//Case 7
			wowRedirection = false;
			fileName = (@"C:\WINDOWS\system32\drivers\acpi.sys");
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 7"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The File Path is: " , fileName));
			if(VersionUtilities.GetVersionByFile( wowRedirection , fileName , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			//Case 8
			wowRedirection = false;
			// With redirection off, system32 here is the native directory, while case 9 reads the
			// SysWOW64 copy of the same file.
			fileName = (@"C:\WINDOWS\system32\aclui.dll");
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 8"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The File Path is: " , fileName));
			if(VersionUtilities.GetVersionByFile( wowRedirection , fileName , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			//Case 9
			wowRedirection = false;
			fileName = (@"C:\WINDOWS\syswow64\aclui.dll");
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 9"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The File Path is: " , fileName));
			if(VersionUtilities.GetVersionByFile( wowRedirection , fileName , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			///////////////////////////////////////////////////////////////////////////////
			//Test cases for GetVersionByPnPID 
			///////////////////////////////////////////////////////////////////////////////

			//Case 10
			pnpId = (@"ACPI\GenuineIntel_-_x86_Family_6_Model_13");
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 10"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The PNPID is: " , pnpId));
			// The device cases reuse strVersion; GetVersionByPnPID clears it itself before it
			// writes a version.
			if(VersionUtilities.GetVersionByPnPID( pnpId , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			//Case 11
			pnpId = (@"PCI\VEN_8086&DEV_27C8&SUBSYS_200A17AA&REV_02");
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 11"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The PNPID is: " , pnpId));
			if(VersionUtilities.GetVersionByPnPID( pnpId , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));
			strVersion.Remove(0 ,strVersion.Length);


			//Case 12
			pnpId =  @"PCI\VEN_8086&DEV_2658&SUBSYS_05651014&REV_03";
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0,-50}","Test Case 12"));
			w.WriteLine(String.Format("{0,-50}","=========================================="));
			w.WriteLine(String.Format("{0, -25}{1}" , "The PNPID is: " , pnpId));
			if(VersionUtilities.GetVersionByPnPID( pnpId , strVersion))
				w.WriteLine(String.Format("{0, -25}{1}" , "The Version is: " , strVersion.ToString()));
			w.WriteLine(String.Format("{0,-50}" , "==========================================" + System.Environment.NewLine));

			// Waits for console input so the window stays open after the last case.
			System.Console.Read();

		}
		#endregion test
	}
}

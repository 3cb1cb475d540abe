/*
 * Reads a system-information XML report, loaded once into an XPath document, and answers typed
 * lookups by section, table, row and item ID. Every public getter goes through GetSingleValue or
 * GetMultipleValues. Both build an XPath path ending in one of four element names (ASC, STR, DEC,
 * HEX) and return the matched text. Single lookups take the first matching node, while multiple
 * lookups collect that item from every row of a table. Most properties catch failures, log them
 * and return null, so callers see missing data rather than exceptions. DriverInfo and PnPIDs
 * combine several multi-row lookups into one result.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using Rendavan.Egather.Exceptions;
using Rendavan.Util.Log;
using Telrevex.Util.Log;

namespace Rendavan.Egather
{
	public class EgatherParser
	{
		/// <summary>
		/// Element names for the value's encoding; they form the last step of the XPath path and
		/// are the only types validateArguments accepts.
		/// </summary>
		private const string ASC = "ASC";
		private const string HEX = "HEX";
		private const string DEC = "DEC";
		private const string STR = "STR";

		private RendavanLogger rendavanLogger = RendavanLogger.Instance;
		/// <summary>
		/// Parsed once in the constructor and only read afterwards; each lookup creates its own
		/// navigator over it.
		/// </summary>
		private XPathDocument query = null;

		public EgatherParser(string egatherFileOutput)
		{
			// Loads and parses the whole file here, so a missing or malformed file fails at
			// construction rather than at the first lookup.
			query = new XPathDocument(egatherFileOutput);
		}

		protected string GetSingleValue(string section, string table, string row, string id, string type)
		{
			string value = null;
			try
			{
				// Runs inside the try, so null or bad-type arguments are also logged before they
				// reach the caller.
				validateArguments(section, table, row, id, type);
				// Construct XPATH expression.
				string xpathQuery = "//SECTION[@ID='" + section + "']/TABLE[@ID='" +
					table + "']/ROW[@ID='" + row + "']/" + type + "[@ID='" + id + "']/.";

				XPathNavigator nav = query.CreateNavigator();
				XPathExpression xpathExpr = nav.Compile(xpathQuery);
				XPathNodeIterator xpathNode = nav.Select(xpathExpr);

				// The loop body returns on the first node, so any later matches are ignored.
				while (xpathNode.MoveNext())
				{
					XPathNavigator queryResult = xpathNode.Current.Clone();
					// Get the Value.
					return queryResult.Value.ToString();
				}
			}
			catch (Exception ex)
			{
				rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Error gathering single value", ex);
				throw ex;
			}
			// Reached only when the query matched no node.
			return value;
		}

		/// <summary>
		/// Uses the same path as GetSingleValue but with no row filter, so the item is taken from
		/// every ROW of the table in document order. Validation runs before the try, so its
		/// exceptions reach the caller; failures while reading are only logged and give null.
		/// </summary>
		protected string[] GetMultipleValues(string section, string table, string id, string type)
		{
			validateArguments(section, table, id, type);
			// Construct XPATH expression.
			string xpathQuery = "//SECTION[@ID='" + section + "']/TABLE[@ID='" +
				table + "']/ROW/"  + type + "[@ID='" + id + "']/.";

			XPathNavigator nav = query.CreateNavigator();
			XPathExpression xpathExpr = nav.Compile(xpathQuery);
			XPathNodeIterator xpathNode = nav.Select(xpathExpr);

			// Execute expression.
			try
			{
				// Sized from the match count up front so that each matched node fills one slot; a
				// table with no matching rows gives an empty array, not null.
				string[] retValue = new string[xpathNode.Count];
				int index = 0;
				while (xpathNode.MoveNext())
				{
					XPathNavigator queryResult = xpathNode.Current.Clone();
					// Get the Value.
					retValue[index++] = queryResult.Value.ToString();
				}
				return retValue;
			}
			catch (Exception ex)
			{
				rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Throws NullReferenceException if any argument is null, and ArgumentException if type is
		/// not one of the four element names.
		/// </summary>
		private void validateArguments(string section, string table, string row, string id, string type)
		{
			if (section == null || table == null || row == null
				|| id == null || type == null)
				throw new NullReferenceException("Arguments cannot be null");
			if (!(type.Equals(ASC) || type.Equals(HEX) || type.Equals(DEC)
				|| type.Equals(STR)))
				throw new ArgumentException("Invalid type: " + type);
		}

		private void validateArguments(string section, string table, string id, string type)
		{
			// Passes an empty row so that the null check on row succeeds for the multi-row
			// lookups, which have no row.
			validateArguments(section, table, "", id, type);
		}

		public string GetAsc(string section, string table, string row, string id)
		{
			return GetSingleValue(section, table, row, id, ASC);
		}

		public string GetStr(string section, string table, string row, string id)
		{
			return GetSingleValue(section, table, row, id, STR);
		}

		/// <summary>
		/// Parses the DEC text as a 16-bit integer. Example: "42" gives 42, while "40000" overflows
		/// Int16, is logged and gives 0. A missing value (null) also gives 0. Lookup errors thrown
		/// by GetSingleValue are not caught here.
		/// </summary>
		public int GetDec(string section, string table, string row, string id)
		{
			int retValue = 0;
			string value = GetSingleValue(section, table, row, id, DEC);
			try
			{
				retValue = Convert.ToInt16(value);
			}
			catch (Exception ex)
			{
				rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
			}
			return retValue;
		}

		public string GetHex(string section, string table, string row, string id)
		{
			return GetSingleValue(section, table, row, id, HEX);
		}

		public string[] GetAscs(string section, string table, string id)
		{
			return GetMultipleValues(section, table, id, ASC);
		}

		public string[] GetStrs(string section, string table, string id)
		{
			return GetMultipleValues(section, table, id, STR);
		}

		public string[] GetDecs(string section, string table, string id)
		{
			return GetMultipleValues(section, table, id, DEC);
		}

		public string[] GetHexs(string section, string table, string id)
		{
			return GetMultipleValues(section, table, id, HEX);
		}

		/// <summary>
		/// Like the other single-value properties, this passes an empty row ID, so it matches a ROW
		/// whose ID attribute is empty. Failures are written to the console and give null.
		/// </summary>
		public string SystemVendor
		{
			get 
			{
				string systemVendor = null;
				try 
				{
					systemVendor = GetAsc("SYSTEM SUMMARY", "System Summary", 
						"", "System Vendor");	
				}
				catch (Exception ex) 
				{
					Console.WriteLine("Exception: {0}", ex.ToString());
				}
				return systemVendor;
			}
		}

		public string MTM
		{
			get
			{
				try
				{
					return GetAsc("SYSTEM SUMMARY", "System Summary", 
						"", "System Model");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
					return null;
				}
			}
		}

		public string OS
		{
			get
			{
				try
				{
					return GetAsc("SYSTEM SUMMARY", "Operating System", 
						"", "OS");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Exception gathering OS value.",ex);
					return null;
				}
			}
		}

		public string OSName
		{
			get
			{
				try
				{
					return GetAsc("SYSTEM SUMMARY", "Operating System", 
						"", "Name");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Exception gathering OSName value.",ex);
					return null;
				}
			}
		}

		public string OSServiceLevel
		{
			get
			{
				string value = null;

				try
				{
					value = GetAsc("SYSTEM SUMMARY", "Operating System", 
						"", "Service Level");
					// Empty and missing service levels both become "default", while a failed
					// lookup gives an empty string, so callers can tell the two cases apart.
					if (value == "" || value == null) value = "default";
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Exception gathering OSServiceLevel value.",ex);
					value = "";
				}

				return value;
			}
		}

		public string OSLanguage
		{
			get
			{
				try
				{
					// Unlike the other system properties, this one names a specific row, "System
					// Default".
					return GetAsc("REGIONAL SETTINGS", "Locale Info", "System Default", "Locale Language");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Exception gathering OSLanguage value.",ex);
					return null;
				}
			}
		}

		public string Bios
		{
			get
			{
				string biosVersion = null;
				try
				{
					biosVersion = GetAsc("SMBIOS INFORMATION", "BIOS Information", 
						"", "Version");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return biosVersion;
			}
		}

		public string BiosDate
		{
			get
			{
				string biosDate = null;
				try
				{
					biosDate = GetAsc("SMBIOS INFORMATION", "BIOS Information", 
						"", "Release Date");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return biosDate;
			}
		}

		public string EmbededControllerVersion
		{
			get
			{
				string ecVersion = null;
				try
				{
					// Reads a STR element, not ASC, from the row whose ID is "EC".
					ecVersion = GetStr("Firmware Information", "Firmware Information",
						"EC", "Version");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return ecVersion;
			}
		}

		public string[] AddRemoveProgramsProductCodes
		{
			get
			{
				string[] productCodes = null;
				try
				{
					// Null when the lookup fails, and empty when the table has no product codes.
					productCodes = GetStrs("Installed Software", "Software shown by Add/Remove Programs", "Product Code");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return productCodes;
			}
		}

		public string[] DriverTimeStamps
		{
			get
			{
				string[] timeStamps = null;
				try
				{
					timeStamps = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Timestamp");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return timeStamps;
			}
		}


		/// <summary>
		/// Private helper that feeds DriverInfo; it and the two helpers below each return one
		/// column of the Device Drivers table.
		/// </summary>
		private string[] DriverServiceNames
		{
			get
			{
				string[] serviceNames = null;
				try
				{
					serviceNames = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Service");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return serviceNames;
			}
		}
    
		private string[] DriverServiceVersions
		{
			get
			{
				string[] serviceVersions = null;
				try
				{
					serviceVersions = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Version");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return serviceVersions;
			}
		}

		private string[] DriverPaths
		{
			get
			{
				string[] paths = null;
				try
				{
					paths = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Path");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return paths;
			}
		}

		/// <summary>
		/// Joins four column lookups into one object per driver row, pairing entries by position.
		/// It therefore relies on each column having one entry per row in the same order. The array
		/// length comes from the service-name column.
		/// </summary>
		public DriverInformation[] DriverInfo
		{
			get
			{
				string[] driverNames = DriverServiceNames;
				string[] driverVersions = DriverServiceVersions;
				string[] driverPaths = DriverPaths;
				string[] driverTimestamps = DriverTimeStamps;

				DriverInformation[] driverInfo = new DriverInformation[driverNames.Length];

				for (int i = 0; i < driverInfo.Length; i++)
				{
					driverInfo[i] = new DriverInformation();
					driverInfo[i].ServiceName = driverNames[i];
					driverInfo[i].ServiceVersion = driverVersions[i];
					driverInfo[i].DriverPath = driverPaths[i];
					driverInfo[i].ServiceDate = driverTimestamps[i];
				}
				return driverInfo;
			}
		}

		/// <summary>
		/// Plain holder for one driver row; ToString prints its four fields as a labelled block.
		/// </summary>
		public class DriverInformation
		{
			private string serviceName;
			private string serviceVersion;
			private string serviceDate;
			private string driverPath;

			public override string ToString()
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("{" + " ---------------------------------Driver Info: \n");
				sb.Append("  Service Name:\t\t").Append(serviceName).Append("\n");
				sb.Append("  Service Version:\t").Append(serviceVersion).Append("\n");
				sb.Append("  Service Date:\t\t").Append(serviceDate).Append("\n");
				sb.Append("  Drive path:\t\t").Append(driverPath).Append("\n");
				sb.Append("} ");
				return sb.ToString();
			}

			public string DriverPath
			{
				get { return driverPath; }
				set { this.driverPath = value; }
			}

			public string ServiceDate
			{
				get { return serviceDate; }
				set { serviceDate = value; }
			}

			public string ServiceName
			{
				get { return serviceName; }
				set { serviceName = value; }
			}

			public string ServiceVersion
			{
				get { return serviceVersion; }
				set { serviceVersion = value; }
			}
		}

		/// <summary>
		/// Returns one entry per IDE SMART device row; Main pairs it with HDDModel by index.
		/// </summary>
		public string[] HDDFirmware
		{
			get
			{
				string[] firmwares = null;
				try
				{
					firmwares = GetAscs("IDE DEVICE INFORMATION", 
						"IDE SMART Devices", 
						"Firmware");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return firmwares;
			}
		}

		public string[] HDDModel
		{
			get
			{
				string[] hddModels = null;
				try
				{
					hddModels = GetAscs("IDE DEVICE INFORMATION", 
						"IDE SMART Devices", 
						"Model");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return hddModels;
			}
		}

		/// <summary>
		/// Flattens comma-separated ID lists from the HardwareID column and then the CompatibleIDs
		/// column into one array, hardware IDs first. Example: HardwareID rows "A,B" and "C" plus a
		/// CompatibleIDs row "D" give A, B, C, D. Entries are not trimmed or de-duplicated, and an
		/// empty item yields an empty entry.
		/// </summary>
		public string[] PnPIDs
		{
			get
			{
				string[] pnpIDs = null;
				System.Collections.ArrayList ids = new System.Collections.ArrayList();

				try
				{
					pnpIDs = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs","HardwareID");
					foreach (string pnpID in pnpIDs)
					{
						// Split the multiple ids into a array.
						string[] pnpIDSplit = pnpID.Split(new char[]{','});
						foreach (string id in pnpIDSplit)
						{
							// Add it to the array list.
							ids.Add(id);
						}
					}

					pnpIDs = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs","CompatibleIDs");
					foreach (string pnpID in pnpIDs)
					{
						// Split the multiple ids into a array.
						string[] pnpIDSplit = pnpID.Split(new char[]{','});
						foreach (string id in pnpIDSplit)
						{
							// Add it to the array list.
							ids.Add(id);
						}
					}
				}
				catch (Exception ex)
				{
					// IDs gathered before a failure are kept and returned.
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,ex.Message);
				}
				return ids != null ? (string[])ids.ToArray(typeof(string)) : new string[]{""};
			}
		}

		/// <summary>
		/// Reads the same item as CPUAddressWidth, "CPU Address Width".
		/// </summary>
		public string CPU
		{
			get
			{
				try
				{
					return GetAsc("SYSTEM SUMMARY", "Operating System", 
						"", "CPU Address Width");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Exception gathering CPU value.",ex);
					return null;
				}
			}
		}

		public string CPUArchitecture
		{
			get
			{
				try
				{
					return GetAsc("SYSTEM SUMMARY", "Operating System", 
						"", "CPU Architecture");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Exception gathering CPU value.",ex);
					return null;
				}
			}
		}

		public string CPUAddressWidth
		{
			get
			{
				try
				{
					return GetAsc("SYSTEM SUMMARY", "Operating System", 
						"", "CPU Address Width");
				}
				catch (Exception ex)
				{
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.ERROR,"Exception gathering CPU value.",ex);
					return null;
				}
			}
		}

		/// <summary>
		/// Console harness that loads one report and prints each property group in turn.
		/// </summary>
		public static void Main(string[] args)
		{
			string filepath = @"D:\Download\Software\TVIA\full.XML";
			EgatherParser parser = new EgatherParser(filepath);

			// Gathers all the System Level information currently
			Console.WriteLine("System Vendor: " + parser.SystemVendor);
			Console.WriteLine("System Model: " + parser.MTM);
			Console.WriteLine("OS: " + parser.OS);
			Console.WriteLine("OSName: " + parser.OSName);
			Console.WriteLine("OS Service Level: " + parser.OSServiceLevel);
			Console.WriteLine("OS Language: " + parser.OSLanguage);
			Console.WriteLine("Bios: " + parser.Bios);
			Console.WriteLine("Bios date: " + parser.BiosDate);
			Console.WriteLine("Embeded controler version: " + parser.EmbededControllerVersion);			
			
			// Gathers the Installed Software information			
			Console.WriteLine("\nInstalled software: ");
			string[] productCodes = parser.AddRemoveProgramsProductCodes;
			for (long i = 0; i < productCodes.LongLength; i++)
				Console.WriteLine("\tProduct Code: " + productCodes[i]);

			// Gathers the Driver information
			Console.WriteLine("\nDriver Services: ");
			DriverInformation[] driverTable = parser.DriverInfo;
			for (long i = 0; i < driverTable.LongLength; i++)
				Console.WriteLine(driverTable[i].ToString());

			// Gathers the HDD information
			Console.WriteLine("\nHDD: ");
			string[] firmwares = parser.HDDFirmware;
			string[] hdds = parser.HDDModel;
			// Models are indexed using the firmware count, so the two lists are taken as
			// row-aligned.
			for (int i = 0; i < firmwares.Length; i++)
			{
				Console.WriteLine("\tModel: " + hdds[i]);
				Console.WriteLine("\tFirmware: " + firmwares[i]);
			}

			// Gathers the PnP ID information
			Console.WriteLine("\nPnPIDs: ");
			string[] pnpirs = parser.PnPIDs;
			for (int i = 0; i < pnpirs.Length; i++)
				Console.WriteLine("\tHardware ID: " + pnpirs[i]);
		}
	}
}

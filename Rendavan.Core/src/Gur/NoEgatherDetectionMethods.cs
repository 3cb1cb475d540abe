using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using Rendavan.Util.Log;
using Telrevex.Util.Log;
using Rendavan.Engine;
using Rendavan.Util;

namespace Rendavan.Gur
{
	public class NoEgatherDetectionMethods
	{
	
		private static RendavanLogger logger = RendavanLogger.Instance;

		#region Detections Methods
			  

		/// <summary>
		/// Runs a command line and returns true only when its exit code equals expectedReturnCode.
		/// A null or empty command, or any exception while running it, gives false.
		/// </summary>
		public static bool evalExternalDetection(string exeFile , int expectedReturnCode)
		{
			if(exeFile == null)
				return false;
			else if(exeFile.Equals(""))
				return false;
  			
			exeFile = PathExpander.getExpandedPath(exeFile);
			
			string cmd = "";
			string args = "";
			
			GetCmdArgs(exeFile, out cmd, out args);

			int returnCode = 0;
			bool result = false;
			
			try
			{
				// The working directory is the process's current directory, not the executable's
				// folder.
				returnCode =  WindowsServiceInstaller.ExecuteCommand(System.Environment.CurrentDirectory, cmd , args);
				result = returnCode == expectedReturnCode;
			}
			catch(Exception e )
			{	logger.Logger.Log(Level.ERROR, "Problem executing external detection file", e); }
			
			logger.Logger.Log(Level.DEBUG, "ReturnCode: " + returnCode + " ExpectedReturnCodes: " + expectedReturnCode +  " Result: " + result );
   
			return result;
		}  
  

		
		/// <summary>
		/// Splits a command line whose executable path may contain spaces. Leading words are joined
		/// one at a time until the joined text, or the same text with ".exe" or ".com" added,
		/// exists as a file. The remaining text becomes args, with its leading space kept.
		/// </summary>
		private static void GetCmdArgs(string cmdLine, out string cmd, out string args)
		{			
			char[] seps = { ' ' } ;
			string[] commands = cmdLine.Split(seps);                                                         
			 
			string lCmd = "";  
			foreach(string s in commands) {           
				lCmd += s;               
				string withExeExt = string.Format("{0}.exe",lCmd);
				string withComExt = string.Format("{0}.com",lCmd);
				
				Console.WriteLine("ComandLine: " + lCmd);
				Console.WriteLine("Exe: " + withExeExt);
				Console.WriteLine("Com: " + withComExt);
				
				if(File.Exists(lCmd)||File.Exists(withExeExt)||File.Exists(withComExt)) {               
					break;               
				}         
				lCmd += " ";                               
			}                                         
			cmd = lCmd;         
			// If no prefix resolves to a file, cmd is the whole line plus a trailing space, which
			// makes it longer than cmdLine, so args is null.
			if (cmd.Length >= cmdLine.Length) {
				args = null;
			}
			else {
				args = cmdLine.Substring(cmd.Length);   
			}		
		}



		/// <summary> 
		/// Runs a command.  
		/// </summary>  
		/// <returns> Returns the exit code of the command. </returns> 
		/// <param name="cmd"> Command to run. </param>  
		/// <param name="sArgs"> Arguments for command. </param> 

		private static int runCmd(string cmd, string sArgs) 
		{   
			//Creates a process to run the command 
			Process p = new Process(); 
			
			//checks if sArgs is empty or null
			ProcessStartInfo pStart;
			if (sArgs!=null && sArgs!="")
				pStart = new ProcessStartInfo(cmd, sArgs);
			else
				pStart = new ProcessStartInfo(cmd); 
				
			//This hides the DOS screen while the bath runs... 
			pStart.WindowStyle = ProcessWindowStyle.Hidden; 
			p.StartInfo = pStart;
 
			//For testing purposes 
			Console.WriteLine("\n\nFileName Path: {0}\n\n", p.StartInfo.FileName.ToString());

			//run the command in the external process 
			p.Start();
            int exitCode = 0;
			try 
			{ 
				 // WaitForExit with no timeout blocks until the process ends, so this loop
				 // normally runs once.
				 while (!p.HasExited) 
					  p.WaitForExit(); 
           
				 // Capture the exit code of the process and return it
				 exitCode = p.ExitCode;

				 p.Close(); 
			} 
			catch(Exception e ) 
			{ 
				 Console.WriteLine("Exception: {0}", e.ToString()); 
			} 
   
			return exitCode;
		}  
		
		
		
		/// <summary>
		/// True when the file's last-write date in the time zone timeZone hours from UTC equals the
		/// given date, which must be in "yyyy-mm-dd" form. Fewer than three parts gives false, and
		/// non-numeric parts throw.
		/// </summary>
		public static bool evalFileDate(string filePath, string date, int timeZone)
		{
			if (filePath == null)
				return false;
			else if (filePath.Equals(""))
				return false;
			
			if (date == null)
				return false;
			else if (date.Equals(""))
				return false;
			
			FileInfo fileInfo = new FileInfo(PathExpander.getExpandedPath(filePath));
			string[] dateArray = date.Split('-');
			
			// yyyy-mm-dd
			int year = 0;
			int month = 0;
			int day = 0;
			bool result = false;
			
			if(dateArray.Length > 2 )
			{
				year = Convert.ToInt32(  dateArray[0] );
				month = Convert.ToInt32( dateArray[1] );
				day = Convert.ToInt32(  dateArray[2]  );
				
				DateTime compareDate = new DateTime(year, month, day);
				
				TimeSpan tZone = new TimeSpan(timeZone, 0, 0);
				// The UTC last-write time as the clock of that time zone shows it.
				DateTime fileDate = fileInfo.LastWriteTimeUtc.Add(tZone);
				
				result =	(fileDate.Year  == compareDate.Year &&  
							fileDate.Month == compareDate.Month &&
							fileDate.Day == compareDate.Day );
						
				// This log prints the local last-write date, while the comparison above uses the
				// date in the given time zone, so the two can differ by a day.
				logger.Logger.Log(Level.DEBUG, "\nFile Date:     " + fileInfo.LastWriteTime.Year + "-" +
																	 fileInfo.LastWriteTime.Month + "-" +
																	 fileInfo.LastWriteTime.Day + "\nCompare Date:  " +
																	 compareDate.Year + "-" + compareDate.Month + "-" + compareDate.Day + 
																	 "\nResult: " + result);
			}
			
			return result;
			
		}
		
		
		/**
		 * Evaluates the file version
		 *
		 * @param file File Path to evaluate
		 * @param version Version to evaluate. Should the version when the file was changed
		 * @return if the product was detected or not
		 */
		public static bool evalFileVersionByVersion( string file, string version )
		{
			if(file == null)
				return false;
			else if(file.Equals(""))
				return false;
				
				
			file = PathExpander.getExpandedPath(file);
			
			FileInfo fileInfo = new FileInfo(file);
			bool result ;
			
			if(fileInfo.Exists)
			{
				System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(file);
				logger.Info( "FileVersion: " + fileVersionInfo.FileVersion );
				string fileVersion = fileVersionInfo.FileVersion;
				// The file's FileVersion is passed as the value to compare and version as the
				// pattern. A file with no version resource gives a null FileVersion, which
				// matches no version.
				result = fileVersion != null && LevelVersionParser.parseVersion(version , fileVersion);
				logger.Logger.Log( Level.DEBUG , "File Version: " + fileVersion + ", Validate Version: " + version + "Result: " + result );
				
			}
			else
			{
				result = false;
				logger.Logger.Log( Level.DEBUG , "evalFileVersionByVersion is false because the file doesn't exist!!!" );
			}
			return result;
		}

		/**
		 * Evaluates the file version
		 *
		 * @param file File Path to evaluate
		 * @param version Version to evaluate. Should the version when the file was changed
		 * @return if the product was detected or not
		 */
		public static bool evalFileVersionByLevel( string file, string version )
		{
			if(file == null)
				return false;
			else if(file.Equals(""))
				return false;
				
			file = PathExpander.getExpandedPath(file);
			
			FileInfo fileInfo = new FileInfo(file);
			bool result ;
			
			if(fileInfo.Exists)
			{
				System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(file);
				logger.Info( "ProductVersion: " + fileVersionInfo.FileVersion );
				string fileVersion = fileVersionInfo.FileVersion;
				
				// Level matching uses wildcard rules rather than version comparison. A null
				// FileVersion is treated as an empty string here.
				result = LevelVersionParser.parseLevel(version , fileVersion);
				logger.Logger.Log( Level.DEBUG , "File Version: " + fileVersion + ", Validate Version: " + version + ", Result: " + result );
			}
			else
			{
				result = false;
				logger.Logger.Log( Level.DEBUG , "evalFileVersionByLevel is false because the file doesn't exist!!!" );
			}
			return result;
		}
		
		
		/// <summary>
		/// Returns true as soon as any one of the files exists, so this is an OR across the list.
		/// The caller's array is modified in place: nulls become "" and the other paths are
		/// expanded.
		/// </summary>
		public static bool evalFileExists(string[] files)
		{
			for(int i=0;i<files.Length;i++)
				if(files[i] == null)
					files[i] = "";
				else 
					files[i] = PathExpander.getExpandedPath(files[i]);
		
			bool result = false;
			int ok = 0;
			for(int i = 0; i < files.Length ; i++)
			{
			
				if( !files[i].Equals(""))
				{
					FileInfo fileInfo = new FileInfo(files[i]);
					if(fileInfo.Exists)
					{
						ok++;
						result = true;
						logger.Logger.Log( Level.DEBUG , "File Exist?: " + files[i] + ", Result: " + true );
						// Setting i to the array length ends the scan after the first file found.
						i = files.Length;
					}
					else
					{
						logger.Logger.Log( Level.DEBUG , "File Exist?: " + files[i] + ", Result: " + false );
					}
				}
			}
			return result;
		}
		
		
		private static string  arrayTostring(object[] array)
		{
			if(array == null)
				return "null";
			
			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			for(int i = 0 ; i < array.Length ; i++)
				sb.Append("\"" + array[i] + "\", \n");
			
			sb.Append("}");
			return sb + "";
		}
		   
   
   
   
		/// <summary>
		/// True if any candidate update has this name, ignoring case, and a version matching
		/// coreqVersion. No candidate list means false.
		/// </summary>
		public static bool evalCoreqByVersion(string coreqName, string coreqVersion)
		{
			if(coreqName == null)
				return false;
			else if(coreqName.Equals(""))
				return false;
			
			bool result = false;
			
			string coreqDetected = "";
			
			if(GUR2.CandidateUpdates == null)
				return result;
			
			//Evaluating all the available coregs
			for(int i = 0 ; i < GUR2.CandidateUpdates.Length ; i++)
			{
				bool nameEval = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());	
						
				// The version is compared only for a candidate whose name matches.
				bool versionEval = nameEval && LevelVersionParser.parseVersion(coreqVersion,GUR2.CandidateUpdates[i].Package.Version);
				
				if(nameEval)
				{
					if(versionEval)
					{
						//If the coreq is detected
						result = true ;
						coreqDetected = GUR2.CandidateUpdates[i].Package.Name + "\n";
						break;
					}
				}
			}
			logger.Logger.Log(Level.DEBUG , "Evaluating coreq (By version). coreqName: " + coreqName + " coreqVersion " + coreqVersion + " \nAvailable coreqs: "  + coreqDetected + "\n\n Coreq evaluation result: " + result );
			return result;
		}
		
		public static bool evalCoreqByLevel(string coreqName, string coreqLevel)
		{
			if(coreqName == null)
				return false;
			else if(coreqName.Equals(""))
				return false;
			
			bool result = false;
			string coreqDetected = "";
			
			if(GUR2.CandidateUpdates == null)
				return result;
			
			//Evaluating all the available coregs
			for(int i = 0 ; i < GUR2.CandidateUpdates.Length ; i++)
			{
				bool nameEval = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());	
				// The level is matched for every candidate, even when its name does not match.
				bool levelEval = LevelVersionParser.parseLevel(coreqLevel,GUR2.CandidateUpdates[i].Package.Version);
				
				if(nameEval)
				{
					if(levelEval)
					{
						//If the coreq is detected
						result = true ;
						coreqDetected = GUR2.CandidateUpdates[i].Package.Name + "\n";
						break;
					}
				}
			}
			logger.Logger.Log(Level.DEBUG , "Evaluating coreq (By level). coreqName: " + coreqName + " coreqVersion " + coreqLevel + " \nAvailable coreqs: "  + coreqDetected + "\n\n Coreq evaluation result: " + result );
			return result;
		}
		#endregion
	}//class
}//namespace

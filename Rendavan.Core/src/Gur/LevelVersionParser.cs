/*
 * Matches version and level strings against patterns, ignoring case, under four rule sets.
 * parseLevel accepts a '*' at either end or at both ends. parseSypportedSystems matches a prefix,
 * or the text on each side of one '*'. parseOsLang accepts a lone "*" or an exact match.
 * parseVersion hands the comparison to Version.CompareTo. Each method lowercases both inputs
 * before comparing and logs at DEBUG through one shared logger, and Main is a console harness that
 * prints parseSypportedSystems results for sample inputs.
 */
using System;
using Rendavan.Util.Log;
using Telrevex.Util.Log;

namespace Rendavan.Gur
{
	public class LevelVersionParser
	{
		/// <summary>
		/// One logger instance shared by every parse method; each writes its inputs or its result
		/// at DEBUG level through it.
		/// </summary>
		private static RendavanLogger rendavanLog = RendavanLogger.Instance;
	
 
		/// <summary>
		/// Null inputs become empty strings, and two empty inputs give false. The shape of the
		/// pattern picks one branch: a '*' at both ends finds the inner text anywhere in val, a
		/// trailing '*' needs a prefix, a leading '*' needs a suffix, and no '*' needs exact
		/// equality.
		/// </summary>
		public static bool parseLevel(string pattern, string val)
		{
			if(pattern == null)
				pattern = "";
			
			if(val == null)
				val = "";

			//Paterns and received values must be in lowercase
			pattern = pattern.ToLower();
			val = val.ToLower();
			string star = "*";

			rendavanLog.Logger.Log(Level.DEBUG,"Pattern Received: '" + pattern + "', Value Received: '" + val + "'");

			int lengthVal = val.Length ;
			int lengthPattern = pattern.Length;

			bool result = false;
		 
			if( val.Equals("") && pattern.Equals(""))
			{
				return result;
			}

			//empieza  y termina con *
			if(pattern.StartsWith(star) && pattern.EndsWith(star))
			{
				// For the pattern "*" alone, Length - 2 is -1, so valTemp stays 0. The inner text
				// is then empty and any val, even an empty one, matches at i = 0.
				int valTemp = 0;
				if(pattern.Length - 2 >= 0)
					valTemp = pattern.Length - 2; 
				
				string patternCorto = pattern.Substring(1,valTemp);
				// A window the length of the inner text slides over val. For "*abc*" and "xabcx",
				// nCiclos is 2 and the window matches at i = 1. A val shorter than the inner text
				// makes nCiclos negative, so the loop never runs and result stays false.
				int nCiclos = val.Length - valTemp;
				for(int i = 0 ; i <= nCiclos ; i++)
				{
					if(patternCorto.Equals( val.Substring(i , patternCorto.Length )  )  )
					{
						result = true;
						// Pushing i past nCiclos ends the loop at the first hit.
						i = nCiclos + 1; //Termina la iteracion
					}
				}
			}
           

			//termina con * no importa com comience
			else if(pattern.EndsWith(star))
			{
				int legthTempPattern = pattern.Length - 1 ;
				string patronCorto = pattern.Substring(0 , legthTempPattern);    
				if(val.StartsWith(patronCorto))
					result = true;
				else if(pattern.EndsWith("."+star) && !result)
				{
					rendavanLog.Logger.Log( Level.DEBUG , "Level Parser second check!!!" );  
					// The value may end where the dot stands: "1.2.*" also takes "1.2".
					if(val.StartsWith(patronCorto.Substring(0 , patronCorto.Length -1)  )  )
						result = true;
				}
			}
			//empieza con * no importa com termine
			else if(pattern.StartsWith(star))
			{
				int lengthTempPattern = pattern.Length - 1;
				// For "*abc", Length - 1 is 3 and Substring(1, 3) drops only the star, leaving
				// "abc" as the required suffix.
				string patronCorto = pattern.Substring(1 , lengthTempPattern);  

				if(val.EndsWith(patronCorto))
					result = true;
			}
			else 
			{
				result = val.Equals(pattern);
			}
			rendavanLog.Logger.Log( Level.DEBUG , "Comparation Result: "+ result );
			return result;
		}//parseLevel
 
		/// <summary>
		/// This method has no null guard, so a null argument throws at ToLower. The returned value
		/// is whatever CompareTo gives on a Version built from the lowercased value, with the
		/// lowercased pattern as its argument.
		/// </summary>
		public static bool parseVersion(string pattern, string val)
		{
			//Paterns and received values must be in lowercase
			pattern = pattern.ToLower();
			val = val.ToLower();
			
			rendavanLog.Logger.Log(Level.DEBUG,"Pattern Received: '" + pattern + "', Value Received: '" + val + "'");
			
			bool result = new Version(val).CompareTo(pattern) ;
	
			rendavanLog.Logger.Log( Level.DEBUG , "Pattern: '" + pattern + "', Value: '" + val + "' Compare Result: "+ result);
			
			return result;
		}

		/// <summary>
		/// Unlike parseLevel, a pattern without '*' matches as a prefix here, not by equality. Only
		/// the position of the first '*' is looked up.
		/// </summary>
		public static bool parseSypportedSystems(string pattern, string val)
		{
			//Paterns and received values must be in lowercase
			pattern = pattern.ToLower();
			val = val.ToLower();
			
			bool result = false;
	
			// Any exception inside this block is logged and printed, and result stays false. A
			// null argument has already thrown at ToLower above, outside the block.
			try
			{
				int indexStar = pattern.IndexOf('*');
			 
				// validateSystem returns true for every string, so this test lets every input
				// through.
				if(validateSystem(pattern) && validateSystem(val))
				{			
					if(indexStar == -1)  //solo es 2.01                    
					{
						result = val.StartsWith(pattern);  
						rendavanLog.Logger.Log( Level.DEBUG , "\nPattern: " + pattern + "\nValue:   " + val +"\nNo * result:  " + result);
				
					}
					else if(pattern.EndsWith("*"))
					{
						 
						// For "12345*" the prefix is "12345", so "123456" matches and "1234a643"
						// does not.
						result = val.StartsWith(pattern.Substring(0,pattern.Length -1 ));
						rendavanLog.Logger.Log( Level.DEBUG , "\nPattern: " + pattern + "\nValue:   " + val +"\nEndsWith * result:  " + result);
					}
				 
					else
					{
						Console.WriteLine(pattern + " = " + indexStar + "\nSubString: " + pattern.Substring(0,indexStar) + "\nValue: " + val);
						// A middle '*' splits the pattern into a required prefix and suffix. For
						// "1234*67", "1234A67" and "1234567" match but "12345" does not. The
						// prefix and suffix may not overlap in val.
						result = val.Length >= pattern.Length - 1 &&
								 val.StartsWith    ( pattern.Substring(0                      ,   indexStar    ) ) &&
								 val.EndsWith(pattern.Substring(indexStar + 1,pattern.Length - (indexStar + 1) ) );
						rendavanLog.Logger.Log( Level.DEBUG , "\nPattern: " + pattern + "\nValue:   " + val +"\nContain * result:  " + result);         
					}                       
				}   
			}
			catch(Exception ex)
			{
				rendavanLog.Logger.Log( Level.DEBUG , "Exception Catch\n" , ex);
				Console.WriteLine(ex.StackTrace);
			}
			return result;
		}
   
   		public static bool parseOsLang(string pattern, string val)
		{
			pattern = pattern.ToLower();
			val = val.ToLower();
			bool ret = false;
			
			if( pattern == null || val == null )
				throw new NullReferenceException("Null values are not valid");
				
			// Only a pattern that is exactly "*" acts as a wildcard. Any other pattern, "en*"
			// included, must equal val character for character after lowercasing.
			if(pattern.Equals("*"))
				ret = true;
			else
				ret = pattern.Equals(val);	
				
			rendavanLog.Logger.Log( Level.DEBUG , "Parsing OSLang. Pattern: " + pattern + " Value: " + val + " Result: " + ret );
			
			return ret ;  
		}
   
   /**
    * Util functions
    */
		
		private static bool validateSystem(string val)
		{
			return true;
		}
		
		/// <summary>
		/// Console harness that prints one row of true/false results for each pattern shape, calls
		/// parseVersion once and then waits for a line of input.
		/// </summary>
		public static void Main(string[] args)
		{
			string pattern = "*"; 
			string val = "abchuy";
			
			
			pattern = "2.01.111.4";
			
			string val0 = "2.01.111.3";
			string val1 = "2.01.211.3";
			string val2 = "2.01.111.4";
			string val3 = "2.02.111.2";
			string val4 = "3.02.111.2";
			
			string pa   = "2.02.111";
			string valQWE = "2.01.111.2 (XPServicePack 8)";
			string va   = "2.02.111.2 (XPServicePack 8)";
			string paT  = "2.02.111.2";
   
  
			Console.WriteLine("SupportedSystem Parser Test");  
   

			pattern = "1234567";
			
			val0 = "123";
			val1 = "1234567";
			val2 = "12345678";
			val3 = "123A567";
			val4 = "1234";
			
			// With "1234567" as the pattern, the first row is false, true, true, false, false.
			// With the arguments swapped, the second row is true, true, false, false, true: "1234"
			// starts "1234567", but "12345678" is not a prefix of it.
			Console.WriteLine("No *:\n" +
							parseSypportedSystems(pattern , val0) + ", " +
							parseSypportedSystems(pattern , val1) + ", " +
							parseSypportedSystems(pattern , val2) + ", " +
							parseSypportedSystems(pattern , val3) + ", " +
							parseSypportedSystems(pattern , val4) + "\n" +
							
							parseSypportedSystems(val0 , pattern) + ", " +
							parseSypportedSystems(val1 , pattern) + ", " +
							parseSypportedSystems(val2 , pattern) + ", " +
							parseSypportedSystems(val3 , pattern) + ", " +
							parseSypportedSystems(val4 , pattern)); 
							
							
			pattern = "1234*";
			string pattern2 = "12345*";
			string pattern3 = "123456*";   
						 
			val0 = "1234";
			val1 = "12345";
			val2 = "123456";
			val3 = "1234567";
			val4 = "1234A643";
		   
		   
			// Every value that starts with "1234" gives true for "1234*". For "12345*", "1234" and
			// "1234a643" give false.
			Console.WriteLine("EndsWith *:\n" +   
							parseSypportedSystems(pattern , val0) + ", " +
							parseSypportedSystems(pattern , val1) + ", " +
							parseSypportedSystems(pattern , val2) + ", " +
							parseSypportedSystems(pattern , val3) + ", " +
							parseSypportedSystems(pattern , val4) + "\n" +
							
							parseSypportedSystems(pattern2 , val0) + ", " +
							parseSypportedSystems(pattern2 , val1) + ", " +
							parseSypportedSystems(pattern2 , val2) + ", " +
							parseSypportedSystems(pattern2 , val3) + ", " +
							parseSypportedSystems(pattern2 , val4) + "\n" +
							
							parseSypportedSystems(pattern3 , val0) + ", " +
							parseSypportedSystems(pattern3 , val1) + ", " +
							parseSypportedSystems(pattern3 , val2) + ", " +
							parseSypportedSystems(pattern3 , val3) + ", " +
							parseSypportedSystems(pattern3 , val4)); 
							
			pattern = "1234*67";
			pattern2 = "12345*7";
						 
			val0 = "1234A67";
			val1 = "12345";
			val2 = "123456";
			val3 = "1234567";
			val4 = "1234AB7";
			string val5 = "1234A643";
		   
		   
			Console.WriteLine("Contain *:\n" +   
							parseSypportedSystems(pattern , val0) + ", " +
							parseSypportedSystems(pattern , val1) + ", " +
							parseSypportedSystems(pattern , val2) + ", " +
							parseSypportedSystems(pattern , val3) + ", " +
							parseSypportedSystems(pattern , val4) + ", " +
							parseSypportedSystems(pattern , val5) + "\n" +
							
							parseSypportedSystems(pattern2 , val0) + ", " +
							parseSypportedSystems(pattern2 , val1) + ", " +
							parseSypportedSystems(pattern2 , val2) + ", " +
							parseSypportedSystems(pattern2 , val3) + ", " +
							parseSypportedSystems(pattern2 , val4) + ", " +
							parseSypportedSystems(pattern2 , val5) );

			parseVersion("2.01.2 ^ 2.643" , "2.1.5b0");
			Console.ReadLine();
		}
	}//class
}//namespace

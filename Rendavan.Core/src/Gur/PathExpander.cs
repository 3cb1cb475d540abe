/*
 * Expands percent-delimited tokens such as %TEMP% inside a path or command line into real folder
 * paths, then tidies the path separators. getExpandedPath records where each '%' sits and pairs
 * them into tokens. It hands each token to substitute and joins the results with the literal text
 * that lay between the tokens. substitute maps known token names, ignoring case, to special
 * folders, the temp folder, the current directory or EnvironmentManager values, and turns most of
 * them into 8.3 short form through ConvertToShortPath. Any other token is looked up in the process
 * environment and then in the machine-wide environment key of the registry. getExpandedPath logs
 * its input and result to the console, and Main runs sample inputs by hand.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace Rendavan.Gur
{
    /// <summary>
    /// Holds only static members, so callers use PathExpander.getExpandedPath directly without
    /// creating an instance.
    /// </summary>
    public class PathExpander
    {
        #region Variables

        // enviroment variables
        private const string DESKTOP = "%DESKTOP%";
        /// <summary>
        /// Each token is stored with its percent signs and in upper case, because substitute
        /// compares the whole upper-cased token, such as "%TEMP%", against these constants.
        /// </summary>
        private const string MYDOCUMENTS = "%MYDOCUMENTS%";
        private const string PROGRAMS = "%PROGRAMS%";
        /// <summary>
        /// The token text has no underscore, so only "%PROGRAMFILES%" lands in this case;
        /// "%PROGRAM_FILES%" goes through the environment and registry lookup in substitute's
        /// default branch.
        /// </summary>
        private const string PROGRAM_FILES = "%PROGRAMFILES%";
        private const string STARTUP = "%STARTUP%";
        private const string TEMP = "%TEMP%";
        private const string WINDOWS = "%WINDOWS%";
        private const string SYSTEM = "%SYSTEM%";
        private const string ALLUSERS = "%ALLUSERS%";
        private const string IBMTOOLS = "%IBMTOOLS%";
        private const string PACKAGEPATH = "%PACKAGEPATH%";
        private const string SWDISTAPP = "%SWDISTAPP%";
        private const string MTM = "%MTM%";
        /// <summary>
        /// Registry key under HKLM that GetRegistryEnvironmentVariableValue reads when a token is
        /// neither a named constant nor set in the process environment.
        /// </summary>
        private const string SYSTEM_VARIABLES_REGISTRY_PATH = "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment";

        #endregion

        #region Methods
        /*=============================================================================
	 	 * Methods 
		 *============================================================================*/

        /// <summary>
        /// Convert file paths to it's long name. 
        /// </summary>
        /// <param name="shortname">Path to convert</param>
        /// <param name="longnamebuff">Buffer to hold returned long path name</param>
        /// <param name="buffersize">Buffer size</param>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern uint GetLongPathName(string shortname, StringBuilder longnamebuff, uint buffersize);

        /// <summary>
        /// Convert file paths to it's short name.
        /// </summary>
        /// <param name="path">Path to convert</param>
        /// <param name="shortPath">Buffer to hold returned short path name</param>
        /// <param name="shortPathLength">Buffer size</param>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string path, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);

        /// <summary>
        /// Convert file paths with Enviroment variables to a long path formated for GUR usage.
        /// </summary>
        /// <param name="path">Short path to convert to the long path name.</param>
        /// <returns>String with the converted path.</returns>
        public static string getExpandedPath(string path)
        {
            /*** Variables Declaration ***/
            string[] vPaths;
            int variablesCount;
            char[] pathAsArray;
            int[] indexes;
            string[] newArray;
            bool firstTime;
            int z, k;
            int i, j;
            char[] delim = { '%' };

            /*** Method variables initialization ***/
            path = path.Trim();
            // Trim also strips a trailing "\n" or "\n\r" passed in, so returned values carry no
            // line breaks.
            Console.WriteLine("\nReceived Path: {0}", path);
            vPaths = path.Split(delim);
            variablesCount = 0;
            pathAsArray = path.ToCharArray();

            /*** Counts the '%' characters in the string ***/
            for (i = 0; i < pathAsArray.Length; i++)
            {
                if (pathAsArray[i].Equals('%'))
                {
                    variablesCount++;
                }
            }

            /*** Now we know the length of the array we copy it to an array of equal size.
                 The values in this array say where are the '%' in the string ***/
            indexes = new int[variablesCount];
            // The counter is reset and reused as the write position, so after this loop it again
            // holds the number of '%' characters.
            variablesCount = 0;
            for (k = 0; k < pathAsArray.Length; k++)
            {
                if (pathAsArray[k] == '%')
                {
                    indexes[variablesCount] = k;
                    variablesCount++;
                }
            }

            /*** Create an array to store each Variable and each string separated by the presence of variables ***/
            newArray = new string[variablesCount + 1];

            /*** If there are no variables keep the whole path ***/
            if (variablesCount < 2)
                newArray[0] = path;

            /*** Separate the string into an array of strings ***/
            firstTime = true;
            // Each pass uses two '%' positions, one opening and one closing, because j is also
            // incremented inside the body. Example: for "Hi %TEMP%\a.txt", indexes is {3,8}, and
            // the parts become "Hi ", the expanded temp folder and "\a.txt".
            for (j = 0, z = 0; j + 1 < indexes.Length; j++)
            {
                // Literal text before the first '%' is kept only once, on the first pass, and goes
                // into slot 0. The z++ then shifts the first token into slot 1.
                if (indexes[0] > 0){
                    if (firstTime == true)
                    {
                        newArray[0] = path.Substring(0, indexes[j]);
                        z++;
                        firstTime = false;
                    }
                }
                // Takes a whole token from an opening '%' to its closing '%', both included (e.g.
                // "%TEMP%"), so that substitute() can match it against the constants. Percent
                // signs are consumed in pairs: indexes[j] opens a token and indexes[j + 1] closes
                // it. A last '%' without a partner stays in the text.
                newArray[z] = path.Substring(indexes[j], (indexes[j + 1] - indexes[j]) + 1);
                newArray[z] = substitute(newArray[z]);
                // A blanked token leaves nothing in the output. Example: an unknown "%COCONUT%"
                // with no registry value turns "%COCONUT%\hola.txt" into "\hola.txt".
                if (newArray[z] == null || newArray[z].Equals("null"))
                    newArray[z] = "";
                    // Only the assignment above belongs to the if; this increment always runs, so
                    // the next part goes into the following slot.
                    z++;
                // Moves j onto the closing '%' of the token just handled, so the checks below
                // measure from the token's end.
                j++;

                /*** Check if we're not on the last position ***/
                if ((z < newArray.Length) && ((j + 2) < indexes.Length))
                {
                    // Copies the literal text between this closing '%' and the opening '%' of the
                    // next token. For "%A%x%B%" with indexes {0,2,4,6} it yields "x" from start 3
                    // and length 4 - 2 - 1 = 1.
                    newArray[z] = path.Substring(indexes[j] + 1, (indexes[j + 1] - indexes[j]) - 1);
                    z++;
                }
                else
                {
                    // Copies everything after the last closing '%'. When the path ends with a
                    // closing '%', this is an empty string.
                    newArray[z] = path.Substring(indexes[j] + 1);
                    z++;
                }
            }

            /*** Now reconstruct the path string ***/
            if (path.IndexOf('%') != -1)
            {
                // Paths without any '%' skip this block and are returned trimmed but otherwise
                // unchanged.
                path = "";
                int limit = newArray.Length;

                // With no literal text before the first '%', the parts fill at most as many slots
                // as there are '%' signs, so the spare last slot is dropped. Any other empty slot
                // is null and adds nothing, since C# concatenation treats null as empty.
                if (firstTime == true)
                    limit--;
                
                // A part that starts with a network share prefix ("\\\\server") has that
                // prefix held as "\0" while the doubled separators are collapsed.
                for (int x = 0; x < limit; x++)
                    path += (newArray[x] != null && newArray[x].StartsWith("\\\\")) ?
                        "\0" + newArray[x].Substring(2) : newArray[x];
                // Collapses runs of separators left where a substituted folder, which ends in '\',
                // meets literal text that starts with '\'. Example: "C:\WINDOWS\" + "\TAPI.DLL"
                // joins to "C:\WINDOWS\\TAPI.DLL" and becomes "C:\WINDOWS\TAPI.DLL".
                while (path.IndexOf("\\\\") != -1)
                    path = path.Replace("\\\\", "\\");
                // Puts back the leading double backslash of share paths, which the marker kept out
                // of the collapse loop above.
                path = path.Replace("\0", "\\\\");
            }
            Console.WriteLine("Return Path: \"" + path + "\"");
            return path;
        }

        /// <summary>
        /// Convert the path with the variables to the corresponding values
        /// </summary>
        private static string substitute(string subPath)
        {
            // Matching uses the upper-cased copy, so "%temp%" and "%Temp%" both hit TEMP. The
            // default branch still uses the original spelling.
            string t = subPath.ToUpper();
            switch (t)
            {
                case DESKTOP:
                    // The trailing separator lets a token be followed directly by a name, as in
                    // "%DESKTOP%file". Any doubled separator that results is reduced later by
                    // getExpandedPath.
                    subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case MYDOCUMENTS:
                    subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case PROGRAMS:
                    subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case PROGRAM_FILES:
                    subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case STARTUP:
                    subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup) + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case TEMP:
                    // Path.GetTempPath already ends with a separator, so this adds a second one,
                    // which the collapse step in getExpandedPath reduces.
                    subPath = Path.GetTempPath() + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case WINDOWS:
                    // If windir is unset, the null value concatenates to "\" alone.
                    subPath = System.Environment.GetEnvironmentVariable("windir") + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case SYSTEM:
                    subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case ALLUSERS:
                    System.Environment.SpecialFolder mySpecialFolder = System.Environment.SpecialFolder.CommonApplicationData;
                    try
                    {
                        subPath = System.Environment.GetFolderPath(mySpecialFolder);
                        // Keeps the parent of the common application data folder by cutting at its
                        // last '\'. Example: "C:\Documents and Settings\All Users\Application
                        // Data" becomes "C:\Documents and Settings\All Users\".
                        subPath = subPath.Substring(0, subPath.LastIndexOf('\\')) + "\\";
                        subPath = ConvertToShortPath(subPath);
                    }
                    catch (Exception e)
                    {
                        // After a failure, subPath keeps whatever was last assigned: the raw token
                        // or the unshortened folder path.
                        Console.WriteLine(e.StackTrace);
                    }
                    break;
                case IBMTOOLS:
                    // A fixed folder that is neither shortened nor checked for existence.
                    subPath = "C:\\IBMTOOLS\\";
                    break;
                case PACKAGEPATH:
                    // Depends on the process working directory at the time of the call, not on
                    // where the executable lives.
                    subPath = System.Environment.CurrentDirectory + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case SWDISTAPP:
                    subPath = Rendavan.Environment.EnvironmentManager.InstallDirectory + "\\";
                    subPath = ConvertToShortPath(subPath);
                    break;
                case MTM:
                    // Returned as is, with no trailing separator and no shortening;
                    // getExpandedPath turns a null value into an empty string.
                    subPath = Rendavan.Environment.EnvironmentManager.Instance.MTM;
                    break;
                default: // try to resolve a variable environment.
                    // Drops the first and last characters, which are the percent signs. Example:
                    // "%ComSpec%" gives "ComSpec".
                    string removeper = subPath.Substring(1, subPath.Length - 2);
                    subPath = System.Environment.GetEnvironmentVariable(removeper) + "\\";
                    // A length of 1 means the value was "\" alone, so the variable was missing or
                    // empty and the registry is tried instead. A value found in either place is
                    // not shortened.
                    if (subPath.Length <= 1)
                        subPath = GetRegistryEnvironmentVariableValue(removeper);

                    break;
            }
            return subPath;
        }

        private static string GetRegistryEnvironmentVariableValue(string variableName)
        {
            string retValue = string.Empty;
            try
            {
                // Reads the named string value from the machine-wide environment key. Both a null
                // result and a thrown exception come back as an empty string.
                retValue = Telrevex.Util.RegistryUtilities.ReadSZ(
                    Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKLM, 
                    SYSTEM_VARIABLES_REGISTRY_PATH, 
                    variableName);

                if (retValue == null)
                    retValue = string.Empty;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }

            return retValue;
        }

        /// <summary>
        /// Convert long file paths to it's short name. 
        /// </summary>
        /// <param name="Path">Path to convert</param>
        /// <returns>the shortname of the path</returns>
        public static string ConvertToShortPath(string path)
        {

            // The result is capped at 255 characters. If the call fails, for instance because the
            // folder does not exist, or the short path needs a longer buffer, the path is kept as
            // given.
            int buffer = 255;
            
            string retValue = string.Empty;
            
            // Create new string builder.
            StringBuilder shortPath = new StringBuilder(buffer);
            
            // Try to convert long path to short.
            try
            {
                // Try to get the short path.
                int length = GetShortPathName(path, shortPath, buffer);
                // GetShortPathName returns 0 on failure, or a size of at least the buffer when the
                // buffer is too small. Only a smaller positive count means the builder holds the
                // full short path.
                retValue = (length > 0 && length < buffer) ? shortPath.ToString() : path;
            }
                
                // If there was a problem.
            catch (Exception e)
            {
                // Set to null string.
                retValue = "";
                // A thrown exception yields an empty string, unlike a failed call, which returns
                // the input unchanged.
                Console.WriteLine("Error: " + e.Message);
            }

            // Return the new path.
            return retValue;

        }

        // this Main is only to test the program
        public static void Main(string[] args)
        {
            // Manual harness that prints expansions of sample inputs and waits for Enter at the
            // end; it calls getExpandedPath exactly as other callers would.
            System.Console.WriteLine(Path.GetTempPath());
            System.Console.WriteLine(Path.GetFullPath(Path.GetTempPath()));
            // These names are not constants, so they go through the process environment and then
            // the registry. An unset name expands to nothing, giving "\hola.txt".
            System.Console.WriteLine(getExpandedPath(@"%COCONUT%\hola.txt"));
            System.Console.WriteLine(getExpandedPath(@"%PEACH%\hola.txt"));
            System.Console.WriteLine(getExpandedPath(@"%grape%\hola.txt"));
            System.Console.WriteLine(getExpandedPath(@"%Orange%\hola.txt"));

            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-All Variables at the Begining-o-o-o-o-o-o-o-o-\n");
            System.Console.WriteLine(getExpandedPath(@"%WINDOWS%\TAPI.DLL"));
            System.Console.WriteLine(getExpandedPath(@"%MYDOCUMENTS%\desktop"));
            System.Console.WriteLine(getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS"));
            System.Console.WriteLine(getExpandedPath(@"%ALLUSERS%\Just Do It!!!"));
            System.Console.WriteLine(getExpandedPath(@"%SYSTEM%\It's Working =)"));
            System.Console.WriteLine(getExpandedPath(@"%TEMP%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"%PACKAGEPATH%\Funciona!!! ;)"));
            System.Console.WriteLine(getExpandedPath(@"%DESKTOP%\Funciona!!! ;)"));
            // "%PROGRAM_FILES%" does not match the "%PROGRAMFILES%" constant and is handled as an
            // ordinary environment variable name.
            System.Console.WriteLine(getExpandedPath(@"%PROGRAM_FILES%\Funciona!!! ;)"));
            System.Console.WriteLine(getExpandedPath(@"%PROGRAMS%\Funciona!!! ;)"));
            System.Console.WriteLine(getExpandedPath(@"%SWDISTAPP%\Funciona!!! ;)"));
            System.Console.WriteLine(getExpandedPath(@"%STARTUP%\Funciona!!! ;)"));
            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-All Variables at the Begining-o-o-o-o-o-o-o-o-\n");

            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Variables in the Middle-o-o-o-o-o-o-o-o-\n");
            System.Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %WINDOWS%\TAPI.DLL"));
            System.Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %MYDOCUMENTS%\desktop"));
            System.Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS"));
            System.Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %ALLUSERS%\Just Do It!!!"));
            System.Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %SYSTEM%\It's Working =)"));
            System.Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %TEMP%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"Hola checando la Funcion -> %PACKAGEPATH%\Funciona!!! ;)"));
            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Variables in the Middle-o-o-o-o-o-o-o-o-\n");

            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-2 Variables-o-o-o-o-o-o-o-o-\n");
            // The appended "\n" is trimmed off before expansion, so the printed result does not
            // end in a blank line.
            System.Console.WriteLine(getExpandedPath(@"%WINDOWS%\TAPI.DLL  ->  %MYDOCUMENTS%\desktop" + "\n"));
            System.Console.WriteLine(getExpandedPath(@"%ALLUSERS%\Just Do It!!! -> %MYDOCUMENTS%\desktop"));
            System.Console.WriteLine(getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"%IBMTOOLSx%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMPe%\Si Jalo ;)"));
            // Adjacent tokens give an empty literal between them, so the two expansions are joined
            // directly.
            System.Console.WriteLine(getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMPe%%TEMP%"));

            System.Console.WriteLine(getExpandedPath(@"Hola %WINDOWS%\TAPI.DLL  ->  %MYDOCUMENTS%\desktop" + "\n"));
            System.Console.WriteLine(getExpandedPath(@"Hey %DC_HOME%\Just Do It!!! -> %MYDOCUMENTS%\desktop"));
            System.Console.WriteLine(getExpandedPath(@"Que onda %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"Que pacho %PATH%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"Si o no? %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMPe%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"Por que?%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %ComSpec%%TEMP%"));
            System.Console.WriteLine(getExpandedPath(@"Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));
            System.Console.WriteLine(getExpandedPath(@"hola campeon -a %PACKAGEPATH%"));
            System.Console.WriteLine(getExpandedPath(@"no que no campeon -una"));
            // Text placed directly before a token is kept as the prefix part, so the working
            // directory follows "-f" with no space.
            System.Console.WriteLine(getExpandedPath(@"1yf115us.exe -s -ex -f%PACKAGEPATH%"));
            System.Console.WriteLine(getExpandedPath(@"setup.exe -w -f -ex -s%PACKAGEPATH%"));
            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-2 Variables-o-o-o-o-o-o-o-o-\n");

            System.Console.WriteLine(getExpandedPath(@"%SWDISTAPP%\si se quito???"));
            System.Console.WriteLine(getExpandedPath(@"%SWDISTAPP%\sisisisi..."));
            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-3 Variables-o-o-o-o-o-o-o-o-\n");

            System.Console.WriteLine(getExpandedPath(@"y ahora que? %SWDISTAPP%\si se quito??? Hola %WINDOWS%\TAPI.DLL  ->  %MYDOCUMENTS%\desktop" + "\n"));
            System.Console.WriteLine(getExpandedPath(@"Hey %DC_HOME%\Just Do It!!! -> %MYDOCUMENTS%\desktop" ));
            System.Console.WriteLine(getExpandedPath(@"Que onda %IBMTOOLS%\DRIVERS\Que onda %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)" ));
            System.Console.WriteLine(getExpandedPath(@"Que onda %TEMP%\DRIVERS\Que pacho %PATH%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"Si o %MYDOCUMENTS%\TAPI.DLL no? %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMPe%\Si Jalo ;)"));
            System.Console.WriteLine(getExpandedPath(@"%ALLUSERS%\TAPI.DLL Por que?%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %ComSpec%%TEMP%"));
            System.Console.WriteLine(getExpandedPath(@"Si %WINDOWS%\TAPI.DLL Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));
            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-3 Variables-o-o-o-o-o-o-o-o-\n");

            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Per2 Changes Begin-o-o-o-o-o-o-o-o-\n");
            // Tokens followed directly by names, as in "%WINDOWS%TAPI.DLL", rely on the separator
            // that substitute appends.
            System.Console.WriteLine(getExpandedPath(@"y ahora que? %SWDISTAPP%si se quito??? Hola %WINDOWS%TAPI.DLL  ->  %MYDOCUMENTS%\desktop" + "\n") 
            + getExpandedPath(@"Hey %DC_HOME%\Just Do It!!! -> %MYDOCUMENTS%desktop" + "\n")
            + getExpandedPath(@"Que onda %IBMTOOLS%DRIVERS\Que onda %IBMTOOLS%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo ;)" + "\n")
            + getExpandedPath(@"Que onda %TEMP%DRIVERS\Que pacho %PATH%\DRIVERS\UTILITY\W98UTILS <-> %TEMP%\Si Jalo )" + "\n")
            + getExpandedPath(@"Si o %MYDOCUMENTS%TAPI.DLL no? %IBMTOOLS%DRIVERS\UTILITY\W98UTILS <-> %TEMPe%\Si Jalo ;)" + "\n")
            + getExpandedPath(@"%ALLUSERS%TAPI.DLL Por que?%IBMTOOLS%DRIVERS\UTILITY\W98UTILS <-> %ComSpec%%TEMP%" + "\n")
            + getExpandedPath(@"Si %WINDOWS%\TAPI.DLL Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));

            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Per2 Changes Begin 2nd Check-o-o-o-o-o-o-o-o-\n");
            // Every "\n\r" is trimmed away inside getExpandedPath, so these results are printed
            // run together on one line.
            System.Console.WriteLine(getExpandedPath(@"%WINDOWS%\TAPI.DLL" + "\n\r")
            + getExpandedPath(@"%WINDOWS%TAPI.DLL" + "\n\r")
            + getExpandedPath(@"%MYDOCUMENTS%\desktop" + "\n\r")
            + getExpandedPath(@"%MYDOCUMENTS%desktop" + "\n\r")
            + getExpandedPath(@"%IBMTOOLS%\DRIVERS\UTILITY\W98UTILS" + "\n\r")
            + getExpandedPath(@"%IBMTOOLS%DRIVERS\UTILITY\W98UTILS" + "\n\r")
            + getExpandedPath(@"%ALLUSERS%\Just Do It!!!" + "\n\r")
            + getExpandedPath(@"%ALLUSERS%Just Do It!!!" + "\n\r")
            + getExpandedPath(@"%SYSTEM%\It's Working =)" + "\n\r")
            + getExpandedPath(@"%SYSTEM%It's Working =)" + "\n\r")
            + getExpandedPath(@"%TEMP%\Si Jalo ;)" + "\n\r")
            + getExpandedPath(@"%TEMP%Si Jalo ;)" + "\n\r")
            + getExpandedPath(@"%PACKAGEPATH%\Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%PACKAGEPATH%Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%DESKTOP%\Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%DESKTOP%Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%PROGRAMFILES%\Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%PROGRAMFILES%Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%PROGRAMS%\Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%PROGRAMS%Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%SWDISTAPP%\Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%SWDISTAPP%Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%STARTUP%\Funciona!!! ;)" + "\n\r")
            + getExpandedPath(@"%STARTUP%Funciona!!! ;)"));
            System.Console.WriteLine("\n-o-o-o-o-o-o-o-o-o-Per2 Changes End-o-o-o-o-o-o-o-o-\n");
            // Literal text that begins with '\' after %PACKAGEPATH% and %SWDISTAPP% shows the
            // doubled separators being collapsed.
            System.Console.WriteLine(getExpandedPath(@"Si %WINDOWS%\TAPI.DLL Ahi esta %PACKAGEPATH%\Doble <=> %SWDISTAPP%\Doble"));
            // Keeps the console window open until Enter is pressed.
            System.Console.ReadLine();
        }
        #endregion
    }
}

using Rendavan.Util.Log;

using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Rendavan.Util
{
    public class URLUtility
    {
        /// <summary>
        /// Passed alone as the creation flags to CreateProcess.
        /// </summary>
        private const UInt32 NORMAL_PRIORITY_CLASS = 0x00000020;

        /// <summary>
        /// Mirrors the native startup structure field for field, so fields must not be reordered or
        /// retyped. Unicode strings match the wide-character CreateProcess that CharSet.Auto
        /// selects on NT. Apart from cb, every field is left at its default, so each string is null
        /// and each handle is zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            public int cb;
            public String lpReserved;
            public String lpDesktop;
            public String lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Filled by CreateProcess through the out parameter; it holds the handles and ids of the
        /// new process and its first thread.
        /// </summary>
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 dwProcessId;
            public Int32 dwThreadId;
        }

        /// <summary>
        /// A zero descriptor pointer and a bInheritHandle of 0 request default security and handles
        /// that are not inherited.
        /// </summary>
        public struct SECURITY_ATTRIBUTES
        {
            public Int32 nLength;
            public IntPtr lpSecurityDescriptor;
            public Int32 bInheritHandle;
        }

        /// <summary>
        /// A false return means no process was created; SetLastError keeps the Win32 error code for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CreateProcess(
            string lpApplicationName,
            string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            [In] ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// UNKNOWN is what GetOSName returns for any platform or version it does not map, Unix
        /// included.
        /// </summary>
        public enum OSName
        {
            UNKNOWN,
            WINDOWS95,
            WINDOWS98,
            WINDOWS98SECONDEDITION,
            WINDOWSME,
            WINDOWSNT351,
            WINDOWSNT4,
            WINDOWS2000,
            WINDOWSXP,
            WINDOWS2003,
            WINDOWSVISTA
        }

        /// <summary>
        /// Determine on what OS we are running
        /// </summary>
        /// <returns>Operating System Name</returns>
        static OSName GetOSName()
        {
            OperatingSystem os = System.Environment.OSVersion;
            OSName retName = OSName.UNKNOWN;

            switch (os.Platform)
            {
                case PlatformID.Win32NT:
                    // Major 5 is split by minor, and a minor above 2 stays UNKNOWN. Every 6.x
                    // minor maps to WINDOWSVISTA, and any major above 6 stays UNKNOWN.
                    switch (os.Version.Major)
                    {
                        case 3:
                            retName = OSName.WINDOWSNT351;
                            break;
                        case 4:
                            retName = OSName.WINDOWSNT4;
                            break;
                        case 5:
                            {
                                if (os.Version.Minor == 0)
                                    retName = OSName.WINDOWS2000;
                                else if (os.Version.Minor == 1) 
                                    retName = OSName.WINDOWSXP;
                                else if (os.Version.Minor == 2)
                                    retName = OSName.WINDOWS2003;
                            }
                            break;
                        case 6:
                            retName = OSName.WINDOWSVISTA;
                            break;

                    }
                    break;
                case PlatformID.Win32Windows:
                    // Win9x releases are told apart by the minor number alone; the major number is
                    // not checked.
                    switch (os.Version.Minor)
                    {
                        case 0:
                            retName = OSName.WINDOWS95;
                            break;
                        case 10:
                            // Second Edition is 4.10.2222 A: its build number, in the low word,
                            // is 2222, and the letter is only in the service pack text.
                            if ((os.Version.Build & 0xFFFF) == 2222)
                                retName = OSName.WINDOWS98SECONDEDITION;
                            else
                                retName = OSName.WINDOWS98;
                            break;
                        case 90:
                            retName = OSName.WINDOWSME;
                            break;
                    }
                    break;
            }
            return retName;
        }
        /// <summary>
        /// Run URL on Win2000
        /// </summary>
        static void RunURLOn2K(string url)
        {
            RendavanLogger.Instance.Info("try to open:" + url);
            string urlUpperCase = url.ToUpper();

            try
            {
                if (urlUpperCase.StartsWith("HTTP") ||
                    urlUpperCase.StartsWith("HTTPS") ||
                    urlUpperCase.StartsWith("WWW."))
                {
                    // If PROGRAMFILES is unset, the null concatenates as empty text, which gives a
                    // rooted path with no drive.
                    string application = System.Environment.GetEnvironmentVariable("PROGRAMFILES") + "\\Internet Explorer\\iexplore.exe";
                    string dir = Path.GetDirectoryName(application);
                    // The quoted program path is the first token of the command line because
                    // CreateProcess hands the command line to the new process unchanged when an
                    // application name is also given.
                    string cmd = "\"" + application + "\" " + QuoteUrlArgument(url);
                    RendavanLogger.Instance.Info("application: " + application + " \ndir: " + dir + " \ncmd: " + cmd);

                    CreateProcessOnWin2K(application, dir, cmd);
                }
                else
                {
                    RunExecutable(url);
                }

            }
            catch (Exception e)
            {
                // Failures are logged at Info level and not rethrown, so RunURL returns normally
                // either way.
                RendavanLogger.Instance.Info(" run url: " + url + " on win2000 occurred an error: " + e.Message);
            }
        }

        static void RunURLAbove2K(string url)
        {
            RendavanLogger.Instance.Info("try to open:" + url);
            string urlUpperCase = url.ToUpper();
            try
            {
                if (urlUpperCase.StartsWith("HTTP") ||
                    urlUpperCase.StartsWith("HTTPS") ||
                    urlUpperCase.StartsWith("WWW."))
                {
                    // The browser is started and not waited for, so this method returns as soon as
                    // Start does.
                    Process p = new Process();

                    p.StartInfo.FileName = "iexplore.exe";
                    p.StartInfo.Arguments = QuoteUrlArgument(url);
                    p.Start();
                }
                else
                {
                    RunExecutable(url);
                }
            }
            catch (Exception e)
            {
                RendavanLogger.Instance.Info(" run url: " + url + " above win2000 occurred an error: " + e.Message);
            }
        }
        /// <summary>
        /// Wrap a URL as a single command line argument
        /// </summary>
        private static string QuoteUrlArgument(string url)
        {
            // Embedded quotes become %22, so the value cannot close the surrounding quotes early.
            // For example, a"b turns into a%22b.
            string value = url.Replace("\"", "%22");
            // Counts the backslashes at the end and appends the same number again. For example, a\
            // has 1 trailing backslash and becomes "a\\", which Windows argument parsing reads
            // back as a\ instead of treating the backslash as escaping the closing quote.
            int trailing = value.Length - value.TrimEnd('\\').Length;
            return "\"" + value + new string('\\', trailing) + "\"";
        }
        /// <summary>
        /// Run URL on system immediately
        /// </summary>
        public static void RunURL(string url)
        {

            // Only Windows 2000, XP, any 6.x version and Unix (Mono) launch anything. Every other
            // result returns without opening anything or logging.
            OSName osName = GetOSName();
            if (osName == OSName.WINDOWS2000)
                RunURLOn2K(url);
            else if (osName == OSName.WINDOWSXP || osName == OSName.WINDOWSVISTA || System.Environment.OSVersion.Platform == PlatformID.Unix)
                RunURLAbove2K(url);
        }
        static void RunExecutable(string application)
        {
            try
            {
                // A relative path is resolved against the current directory. A malformed path
                // throws, and the catch below logs it.
                FileInfo fInfo = new FileInfo(application);
                if (fInfo.Exists)
                {
                    ProcessStartInfo pStartInfo = new ProcessStartInfo();
                    // The file runs with its own folder as the working directory and is named
                    // there by its bare file name.
                    pStartInfo.WorkingDirectory = fInfo.Directory.FullName;
                    pStartInfo.FileName = fInfo.Name;
                    Process p = new Process();
                    p.StartInfo = pStartInfo;
                    RendavanLogger.Instance.Info("Successfully find the file: " + fInfo.Name + " In folder: " + fInfo.Directory.FullName + " try to run it");
                    p.Start();

                }
                else
                {
                    RendavanLogger.Instance.Info("can't find file: " + application);
                }
            }
            catch (Exception e)
            {
                RendavanLogger.Instance.Info("try to open application: " + application + " occurred an error, error message: " + e.Message);
            }
        }
        /// <summary>
        /// create process using createprocess api
        /// </summary>
        /// <param name="application"></param>
        /// <param name="dir"></param>
        /// <param name="cmd"></param>
        static void CreateProcessOnWin2K(string application, string dir, string cmd)
        {
            // All four structures start zeroed; only the size fields are filled in below.
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
            STARTUPINFO si = new STARTUPINFO();

            SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES ta = new SECURITY_ATTRIBUTES();
            // CreateProcess reads cb and nLength to learn the structure sizes, so they are set for
            // the startup information and both attribute blocks before the call.
            si.cb = Marshal.SizeOf(si);
            sa.nLength = Marshal.SizeOf(sa);
            ta.nLength = Marshal.SizeOf(ta);

            // On success pi holds the new process and thread handles. On failure nothing is
            // opened, so there is nothing to close.
            if (CreateProcess(application, /* application name */
                cmd, /* command line arguments */
                ref sa,  /* process security attributes */
                ref ta,  /* primary thread security attributes */
                false, /* do not handles are inherited */
                NORMAL_PRIORITY_CLASS, /* creation flags  */
                IntPtr.Zero, /* use parent's environment */
                dir,  /* working directory */
                ref si, /* STARTUPINFO pointer  */
                out pi)) /* receives PROCESS_INFORMATION  */
            {
                // The id and handle are logged before the handles are closed, because the handle
                // value means nothing afterwards.
                RendavanLogger.Instance.Info("Process ID (PID): " + pi.dwProcessId);
                RendavanLogger.Instance.Info("Process Handle : " + pi.hProcess);
                // The browser is not waited for, so its thread and process handles are closed.
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
            }
            else
            {
                RendavanLogger.Instance.Info("Can't create process");
            }
        }
        public static void Main(string[] args)
        {
            // Any other argument count, including none, exits without doing anything. A URL
            // containing spaces must be quoted by the calling shell so that it arrives as one
            // argument.
            if (args.Length == 1)
            {
                RunURL(args[0]);
            }
        }
    }
}

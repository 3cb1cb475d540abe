/*
 * Reads and writes Windows registry values of string, multi-string, DWORD and binary kinds, each
 * addressed by a full root hive name, a subkey path and a value name. The getters go through
 * Rendavan.Gur. When EnvironmentManager.RegSwitch is on, they first open the key between
 * Wow64.DisableRedirection and Wow64.EnableRedirection. If that open is skipped or fails, they
 * open the key again with redirection enabled. The string and multi-string setters first ask
 * MatchingTable.WriteOrNot. With administrator rights or on Vista they write through
 * Microsoft.Win32; otherwise they append regedit text to RegFile, which ImportRegFile can later
 * hand to regedit through the command launcher.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Rendavan.Util.Log;

namespace Rendavan.Environment
{
    public class Settings
    {
		protected string path = "";

        static private RendavanLogger logger = RendavanLogger.Instance;

        public Settings()
        {
            this.path = "";
        }
        public Settings(string filepath)
        {
            this.path = filepath;
        }

        /// <summary>
        /// Maps a full hive name such as "HKEY_CURRENT_USER" to its base key by exact,
        /// case-sensitive match. Short forms like "HKCU", other casing, or null match no case and
        /// give null, which each setter treats as nothing to write.
        /// </summary>
        public static Microsoft.Win32.RegistryKey getRegistryKey(string root)
        {
            Microsoft.Win32.RegistryKey myRegistryKey = null;
            switch (root)
            {
                case "HKEY_CLASSES_ROOT":
                    myRegistryKey = Microsoft.Win32.Registry.ClassesRoot;
                    break;
                case "HKEY_CURRENT_USER":
                    myRegistryKey = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                    myRegistryKey = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case "HKEY_USERS":
                    myRegistryKey = Microsoft.Win32.Registry.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    myRegistryKey = Microsoft.Win32.Registry.CurrentConfig;
                    break;
            }

            return myRegistryKey;
        }

        /// <summary>
        /// Static, so every call to getRegistryValueSZ and getRegistryValueSZM writes into these
        /// same two fields and returns what they hold at the end of that call.
        /// </summary>
        static string val = "";
        static string[] valArray;

        /// <summary>
        /// Returns the string value, or null when the key or value can't be found. The one
        /// exception is the HKEY_LOCAL_MACHINE prefix tested below, where a miss throws. A key that
        /// opens but has no such value does not lead to the second, redirected lookup. Bytes are
        /// decoded with Encoding.Default and trailing NUL characters are removed.
        /// </summary>
        public static string getRegistryValueSZ(string root, string key, string field)
        {
            // Reset first so a miss returns null rather than the result of an earlier call.
            val = null;
            bool freg = false;
            try
            {
                // Every branch below turns redirection back on before going further, so it is off
                // only for the first open and query.
                Rendavan.Gur.Wow64.DisableRedirection();

                //Check the Registry before search directory
                if (EnvironmentManager.RegSwitch)
                    freg = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key);

                if (freg)
                {
                    byte[] ret = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Gur.RegType.STRING);
                    Rendavan.Gur.Wow64.EnableRedirection();

                    if (ret != null)
                    {
                        // For example, the bytes for "abc" followed by two zero bytes decode to
                        // "abc\0\0" and trim to "abc".
                        val = System.Text.Encoding.Default.GetString(ret).TrimEnd(new char[] { '\0' });
                        // Nothing GetLevel returns is kept; the value read is already in val.
                        MatchingTable.GetLevel(root, key, field);
                    }
                    else
                        freg = false;
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();

                    //Then Check the System wide Registry
                    freg = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key);
                    if (freg)
                    {
                        byte[] ret = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Gur.RegType.STRING);
                        if (ret != null)
                        {
                            val = System.Text.Encoding.Default.GetString(ret).TrimEnd(new char[] { '\0' });
                            MatchingTable.GetLevel(root, key, field);
                        }
                        else
                            freg = false;
                    }
                }



                // Only a miss under this HKEY_LOCAL_MACHINE prefix is an error; misses anywhere
                // else return null.
                if (!freg && root == "HKEY_LOCAL_MACHINE" && key.StartsWith("Software\\Evritra\\System Update\\Preferences"))
                {
                    throw new Exception("Key not found");
                }
            }
            catch (Exception e)
            {
                logger.Fine("getRegistryValueSZ exception occured: " + e.Message);
                // Logged at Fine level and passed on, so callers still see the exception.
                throw e;
            }
            return val;
        }


        /// <summary>
        /// import reg file.
        /// </summary>
        /// <param name="file">the fullpath of the file</param>
        /// <param name="delete">whether the reg file will be deleted after imported</param>
        public static void ImportRegFile(string file, bool delete)
        {
            // Nothing happens when the file doesn't exist. The launcher is asked to run regedit /s
            // on the file with the Windows directory as its directory, and the path is wrapped in
            // three quote marks on each side. InstallDirectory is joined without a separator, so
            // it has to end with a backslash.
            if (File.Exists(file))
            {
                string windows = System.Environment.GetEnvironmentVariable("windir");
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();

                processStartInfo.FileName = EnvironmentManager.InstallDirectory + "RendavanCommandLauncher.exe";
                string prefix = "/execute regedit /arguments ";
                string directoryArg = " /directory " + windows;
                string typeArg = " /type COMMAND";
                processStartInfo.Arguments = prefix + "/s \"\"\"" + file + "\"\"\"" + directoryArg + typeArg;
                processStartInfo.CreateNoWindow = true;
                process.StartInfo = processStartInfo;
                process.Start();
                // Blocks until the launcher process exits; only then is the file deleted.
                while (!process.HasExited)
                    process.WaitForExit();
                process.Close();

                if (delete && File.Exists(file))
                    File.Delete(file);

                logger.Fine(file + " was imported and deleted");
            }
        }

        /// <summary>
        /// Writes a REG_SZ value, but only when MatchingTable.WriteOrNot allows it for this root,
        /// key and field. Administrators and Vista write straight to the registry; in every other
        /// case a section is appended to RegFile for a later import.
        /// </summary>
        public static void setRegistryValueSZ(string root, string key, string field, string val)
        {
            // A null value is stored as "".
            if (val == null)
                val = "";
            if (MatchingTable.WriteOrNot(root, key, field))
            {
                if (EnvironmentManager.IsAdministrator || EnvironmentManager.IsWindowsVista)
                {
                    Microsoft.Win32.RegistryKey RK = getRegistryKey(root);
                    // An unknown root name gives null here; then nothing is written and no error
                    // is raised.
                    if (RK != null)
                    {
                        // The read-only open only tests that the subkey exists; a second, writable
                        // open does the write.
                        if (RK.OpenSubKey(key) != null)
                        {
                            RK.OpenSubKey(key, true).SetValue(field, val);
                        }
                        else
                        {
                            Console.WriteLine("Creating sub Key...");
                            RK.CreateSubKey(key);
                            RK.OpenSubKey(key, true).SetValue(field, val);
                        }
                        logger.Fine("writting:" + key + "to reg file");
                        RK.Close();
                    }
                }
                else
                {
                    //to write the setting info to .reg file
                    try
                    {
                        // The file is opened only to read its first line. When the file is empty,
                        // or that line isn't the regedit header, the header is appended before the
                        // value.
                        FileStream fs = new FileStream(RegFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        StreamReader rd = new StreamReader(fs, Encoding.Unicode);
                        string line1 = rd.ReadLine();
                        if (line1 == null)
                        {
                            // Closing the reader also closes fs. The file must be closed before a
                            // StreamWriter reopens it, because fs holds it with the default
                            // sharing, which refuses a second writer.
                            rd.Close();
                            fs.Close();
                            using (StreamWriter wr0 = new StreamWriter(RegFile, true, System.Text.Encoding.Unicode))
                                wr0.WriteLine("Windows Registry Editor Version 5.00");
                        }
                        else if ("Windows Registry Editor Version 5.00" != line1.Trim())
                        {
                            rd.Close();
                            using (StreamWriter wr0 = new StreamWriter(RegFile, true, System.Text.Encoding.Unicode))
                                wr0.WriteLine("Windows Registry Editor Version 5.00");
                        }
                        else
                            rd.Close();

                        using (StreamWriter wr = new StreamWriter(RegFile, true, System.Text.Encoding.Unicode))
                        {
                            // Each call appends its own section, even for a key already in the
                            // file; on import, the later line for the same value is applied last.
                            // For example, HKEY_CURRENT_USER, Software\X, field Name and value a"b
                            // give [HKEY_CURRENT_USER\Software\X] and "Name"="a\"b".
                            wr.WriteLine("[" + root + "\\" + key + "]");
                            // Backslashes and quotes inside val are escaped as regedit reads them.
                            wr.WriteLine("\"" + field + "\"=\"" + val.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                        }
                        fs.Close();
                        logger.Info("writting:" + field + "to reg file");
                    }
                    catch (System.Exception ex)
                    {
                        logger.Fine("exception occurs:" + ex.Message);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same two-step lookup as getRegistryValueSZ, for a REG_MULTI_SZ value. Here, a
        /// key that can't be opened in either step throws "Field doesn't exist". The bytes are
        /// decoded with Encoding.Default, trailing NULs are removed, and the rest is split at each
        /// NUL.
        /// </summary>
        public static string[] getRegistryValueSZM(string root, string key, string field)
        {
            bool freg = false;
            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();

                //Check the Registry before search directory
                if (EnvironmentManager.RegSwitch)
                    freg = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key);

                if (freg)
                {
                    byte[] ret = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.STRINGARRAY);
                    Rendavan.Gur.Wow64.EnableRedirection();
                    val = System.Text.Encoding.Default.GetString(ret);
                    // For example, "a\0b\0\0" trims to "a\0b" and splits into {"a", "b"}. A null
                    // query result makes GetString throw, which the catch below logs and rethrows.
                    valArray = val.TrimEnd(new char[] { '\0' }).Split(new char[] { '\0' });
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();

                    //Then Check the System wide Registry
                    freg = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key);
                    if (freg)
                    {
                        byte[] ret = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.STRINGARRAY);
                        val = System.Text.Encoding.Default.GetString(ret);
                        valArray = val.TrimEnd(new char[] { '\0' }).Split(new char[] { '\0' });
                    }
                }

                if (!freg)
                    throw (new Exception("Field doesn't exist"));
            }
            catch (Exception e)
            {
                logger.Fine("getRegistryValueSZM exception occured: " + e.Message);
                throw e;
            }

            return valArray;
        }

        /// <summary>
        /// Stores a REG_MULTI_SZ value under the same WriteOrNot and rights rules as
        /// setRegistryValueSZ. The two branches come in the other order, so the .reg file path
        /// comes first here.
        /// </summary>
        public static void setRegistryValueSZM(string root, string key, string field, string[] val)
        {
            string[] reg = { "" };
            // An empty or null array is stored as a single empty string.
            if (val == null || val.Length < 1)
                val = reg;
            if (MatchingTable.WriteOrNot(root, key, field))
                if (!EnvironmentManager.IsAdministrator && !EnvironmentManager.IsWindowsVista)
                {
                    //to write the setting info to .reg file
                    try
                    {
                        // Header handling matches setRegistryValueSZ: read the first line, close
                        // the file, then append the header if it is missing.
                        FileStream fs = new FileStream(RegFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        StreamReader rd = new StreamReader(fs, Encoding.Unicode);
                        string line1 = rd.ReadLine();
                        if (line1 == null)
                        {
                            rd.Close();
                            fs.Close();
                            using (StreamWriter wr0 = new StreamWriter(RegFile, true, System.Text.Encoding.Unicode))
                                wr0.WriteLine("Windows Registry Editor Version 5.00");
                        }
                        else if ("Windows Registry Editor Version 5.00" != line1.Trim())
                        {
                            rd.Close();
                            using (StreamWriter wr0 = new StreamWriter(RegFile, true, System.Text.Encoding.Unicode))
                                wr0.WriteLine("Windows Registry Editor Version 5.00");
                        }
                        else
                            rd.Close();

                        string sz = "";
                        // Each string is encoded as REG_MULTI_SZ hex in UTF-16LE, two hex digits a
                        // byte, and ends with "00,00,"; the list ends with one more "00,00". For
                        // example, {"ab"} gives "61,00,62,00,00,00,00,00".
                        for (int i = 0; i < val.Length; i++)
                        {
                            byte[] zbytes = System.Text.Encoding.Unicode.GetBytes(val[i]);
                            for (int j = 0; j < zbytes.Length; j++)
                            {
                                // Gives two uppercase hex digits per byte, so 'a' in UTF-16LE,
                                // bytes 97 and 0, becomes "61,00,".
                                string value1 = System.Convert.ToInt32(zbytes[j].ToString()).ToString("X2");
                                value1 += ",";
                                sz += value1;
                            }
                            sz += "00,00,";
                        }
                        using (StreamWriter wr = new StreamWriter(RegFile, true, System.Text.Encoding.Unicode))
                        {
                            wr.WriteLine("[" + root + "\\" + key + "]");
                            // With the default {""}, no character bytes are written, so the line
                            // ends hex(7):00,00,00,00.
                            wr.WriteLine("\"" + field + "\"" + "=" + "hex(7):" + sz + "00,00");
                        }
                        fs.Close();
                    }
                    catch (System.Exception ex)
                    {
                        logger.Fine("exception occurs:" + ex.Message);
                        throw;
                    }
                }
                else
                {
                    // SetValue with a string array stores a REG_MULTI_SZ value.
                    Microsoft.Win32.RegistryKey RK = getRegistryKey(root);
                    if (RK != null)
                    {
                        if (RK.OpenSubKey(key) != null)
                        {
                            RK.OpenSubKey(key, true).SetValue(field, val);
                        }
                        else
                        {
                            Console.WriteLine("Creating sub Key...");
                            RK.CreateSubKey(key);
                            RK.OpenSubKey(key, true).SetValue(field, val);
                        }
                        RK.Close();
                    }
                }

        }

        /// <summary>
        /// Returns a REG_DWORD value read through the same two-step lookup. The first four bytes of
        /// the query result are read with BitConverter in machine byte order, so 2A 00 00 00 gives
        /// 42 on little-endian Windows. A null or short result becomes a generic exception, and a
        /// key that opens in neither step throws "Key doesn't exist".
        /// </summary>
        public static int getRegistryValueDWord(string root, string key, string field)
        {
            int value = 0;
            bool freg = false;
            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();

                //Check the Registry before search directory
                if (EnvironmentManager.RegSwitch)
                    freg = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key);

                if (freg)
                {
                    // Here redirection is turned back on before the query, not after it.
                    Rendavan.Gur.Wow64.EnableRedirection();
                    try
                    {
                        value = System.BitConverter.ToInt32(Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.INT32), 0);
                    }
                    catch (System.Exception)
                    {
                        throw new System.Exception(" The convert is not exist");
                    }
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();

                    //Then Check the System wide Registry
                    freg = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key);
                    if (freg)
                    {
                        try
                        {
                            value = System.BitConverter.ToInt32(Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.INT32), 0);
                        }
                        catch (System.Exception)
                        {
                            throw new System.Exception(" The convert is not exist");
                        }
                    }
                }

                if (!freg)
                    throw (new Exception("Key doesn't exist"));
            }
            catch (Exception e)
            {
                logger.Fine("getRegistryValueDWord exception occured: " + e.Message);
                throw e;
            }
            return value;
        }

        /// <summary>
        /// Writes a REG_DWORD straight to the registry, with no MatchingTable check, no rights test
        /// and no .reg file fallback.
        /// </summary>
        public static void setRegistryValueDWord(string root, string key, string field, int val)
        {
            Microsoft.Win32.RegistryKey RK = getRegistryKey(root);
            if (RK != null)
            {
                if (RK.OpenSubKey(key) != null)
                {
                    if (val.Equals(null))
                        val = 0;
                    RK.OpenSubKey(key, true).SetValue(field, val);
                }
                else
                {
                    Console.WriteLine("Creating sub Key...");
                    RK.CreateSubKey(key);
                    if (val.Equals(null))
                        val = 0;
                    RK.OpenSubKey(key, true).SetValue(field, val);
                }
                RK.Close();
            }
        }

        /// <summary>
        /// Returns the raw REG_BINARY bytes through the same two-step lookup. A key that opens in
        /// neither step throws; a key that opens but yields null from the query returns null.
        /// </summary>
        public static byte[] getRegistryValueBinary(string root, string key, string field)
        {
            byte[] ret = null;
            bool freg = false;
            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();

                //Check the Registry before search directory
                if (EnvironmentManager.RegSwitch)
                    freg = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key);

                if (freg)
                {
                    ret = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.BYTEARRAY);
                    Rendavan.Gur.Wow64.EnableRedirection();
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();

                    //Then Check the System wide Registry
                    freg = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key);
                    if (freg)
                        ret = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field, Rendavan.Gur.RegType.BYTEARRAY);

                }
                if (!freg)
                    throw (new Exception("Field doesn't exist"));
            }
            catch (Exception e)
            {
                logger.Fine("getRegistryValueBinary exception occured: " + e.Message);
                throw e;
            }

            return ret;
        }

        /// <summary>
        /// Writes a REG_BINARY value straight to the registry, with no MatchingTable check and no
        /// .reg file fallback.
        /// </summary>
        public static void setRegistryValueBinary(string root, string key, string field, byte[] val)
        {
            Microsoft.Win32.RegistryKey RK = getRegistryKey(root);
            if (RK != null)
            {
                if (RK.OpenSubKey(key) != null)
                {
                    if (val.Equals(null))
                        val[0] = 0x00;
                    RK.OpenSubKey(key, true).SetValue(field, val);
                }
                else
                {
                    Console.WriteLine("Creating sub Key...");
                    RK.CreateSubKey(key);
                    if (val.Equals(null))
                        val[0] = 0x00;
                    RK.OpenSubKey(key, true).SetValue(field, val);
                }
                RK.Close();
            }
        }

        /// <summary>
        /// Computed once, when the class is initialised, so a later change to InstallDirectory does
        /// not move it. InstallDirectory must end with a backslash.
        /// </summary>
        public static string RegFile = EnvironmentManager.InstallDirectory + @"session\su.reg";
    }
}

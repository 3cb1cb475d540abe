/*
 * Resumes installation after a reboot. StartAfterReboot first removes the ContinueAfterReboot
 * registry value. It then either opens the install-progress GUI or, without the GUI, installs
 * every update whose status is INSTALL_AFTER_REBOOT through SuSdk and shuts the application down.
 * If any step throws, including the cleanup, the catch writes the value back, keeping the SHOWGUI
 * choice, so the next start runs this module again. All registry changes are made by running
 * RegistryTools.exe from the install directory through WindowsServiceInstaller.ExecuteCommand.
 */
using System;
using Rendavan.Environment;
using Rendavan.Sdk;
using Rendavan.Beans;
using Rendavan.Gui;
using Rendavan.Engine;
using Rendavan.Util.Log;

namespace Rendavan.GenericPackageInstaller
{
    public class ContinueAfterReboot
    {
        private Update[] updatesList = null;

        /// <summary>
        /// The value goes under HKLM CurrentVersion\Run, whose entries Windows launches at logon,
        /// so it keeps firing until CleanRegistry deletes it.
        /// </summary>
        private static readonly string RUN_ONCE = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";

        private static readonly string CONTINUE_AFTER_REBOOT = "ContinueAfterReboot";

        /// <summary>
        /// The value concatenates InstallDirectory and "Rendavan.exe" directly, so InstallDirectory
        /// must end with a path separator.
        /// </summary>
        private static readonly string RENDAVAN = @"Rendavan.exe CONTINUEINSTALL";

        private static readonly string SHOWGUI = @" SHOWGUI";

        private RendavanLogger rendavanLogger = null;

        public ContinueAfterReboot()
        {
            rendavanLogger = RendavanLogger.Instance;
        }

        private void WriteInRegistry(bool showGUI)
        {
            // Changes the working directory of the whole process, not only of this command.
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
            rendavanLogger.Info("Writing in the registry the key necessary for start ConinueAfterReboot module");

            // The two branches differ only by the trailing " SHOWGUI" on the stored command, which
            // StartAfterReboot later looks for in its arguments.
            if (showGUI)
            {
                WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory,
                    @"RegistryTools.exe", @"/add /path " + RUN_ONCE + @" /key " + CONTINUE_AFTER_REBOOT + @" /value " + EnvironmentManager.InstallDirectory + RENDAVAN +
                    SHOWGUI + " /type sz");
            }
            else
            {
                WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory,
                    @"RegistryTools.exe", @"/add /path " + RUN_ONCE + @" /key " + CONTINUE_AFTER_REBOOT + @" /value " + EnvironmentManager.InstallDirectory + RENDAVAN +
                    " /type sz");
            }
        }

        private void CleanRegistry()
        {
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
            rendavanLogger.Info("Cleaning the registry");

            // The delete command repeats the same /path, /key and /value text as the add command
            // without SHOWGUI.
            WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory, @"RegistryTools.exe", @"/delete /path " 
                + RUN_ONCE + @" /key " + CONTINUE_AFTER_REBOOT + @" /value " + EnvironmentManager.InstallDirectory + RENDAVAN + " /type sz"); 
        }

        public void StartAfterReboot(string[] arguments)
        {
            
            rendavanLogger.Info("Starting StartAfterReboot");
            bool guiRunning = false; 
            // The match is exact and case-sensitive, so "showgui" leaves guiRunning false.
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i].Equals ("SHOWGUI"))
                {
                    guiRunning = true;
                    break;
                }
            }
            try
            {
                // Cleaning comes first, so a run that succeeds leaves no entry behind, while a
                // failure is re-registered by the catch.
                CleanRegistry();
                // start the GUI
                if (guiRunning)
                    GUIManager.StartInstallProgressGUI();
                else //launch it in the background
                {
                    SuSdk _su = SuSdk.Instance;
                    updatesList = _su.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
                    _su.InstallDeferredUpdates(updatesList);
                    _su.ShutDownApplication();
                }
                
            }
            catch (Exception e)
            {
                WriteInRegistry(guiRunning);
                rendavanLogger.Severe("An error ocurred while ContinueInstallingAfterReboot was executed" + e.Message);
            }

            rendavanLogger.Info("StartAfterReboot is finished");
        }

       
        /// <summary>
        /// Only constructs the object; StartAfterReboot is not called.
        /// </summary>
        private static void Main()
        {
            new ContinueAfterReboot();
        }
    }
}

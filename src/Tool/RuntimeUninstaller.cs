/*
 * Uninstalls the runtime after a Yes/No confirmation, in fixed stages. It runs a quit helper from
 * the install directory and waits for it, then deletes Android image files from the data
 * directory. Next it removes a desktop shortcut and moves another into the install directory. It
 * then deletes the uninstall registry entry, marks InstallType as uninstalled, and asks the local
 * agent server to hide its tray icon. Every stage except the registry one sits in its own
 * try/catch that logs and continues. The base registry key opened first is shared by the early
 * stages and closed only after InstallType is written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BrilaLix.hyperDroid.Common;
using BrilaLix.hyperDroid.Common.HTTP;
using Microsoft.Win32;

namespace BrilaLix.hyperDroid.Tool
{
    public class RuntimeUninstaller
    {
        /// <summary>
        /// Folder identifier for the all-users desktop, passed to SHGetFolderPath.
        /// </summary>
        const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;
        /// <summary>
        /// Buffer capacity handed to SHGetFolderPath, which writes up to this many characters.
        /// </summary>
        const int MAX_PATH = 260;

        [DllImport("shell32.dll")]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, [Out] StringBuilder pszPath);

        public static int Main(string[] args)
        {
            Logger.InitUserLog();
            // Installed before any dialog, so an unhandled failure anywhere below is logged and
            // ends the process with exit code 1.
            InitExceptionHandlers();
            
            Logger.Info("Starting BrilaLix run time uninstaller. PID {0}", Process.GetCurrentProcess().Id);

            DialogResult res = MessageBox.Show("Are you sure want to uninstall BrilaLix?", "Uninstall BrilaLix", MessageBoxButtons.YesNo);
            // Any answer other than Yes returns 0 before any file or registry change.
            if (res != DialogResult.Yes)
            {
                return (0);
            }

            // CreateSubKey opens the key, or creates it if absent, and returns it writable, which
            // the later SetValue needs.
            RegistryKey baseKey = Registry.LocalMachine.CreateSubKey(Strings.RegBasePath);
            // Declared outside the try so the shortcut stage can reuse it; it stays empty if
            // reading throws, or becomes null if the value is missing.
            string installDir = "";
            try
            {
                installDir = (string)baseKey.GetValue("InstallDir");
                string quitFile = Path.Combine(installDir, "HD-Quit.exe");
                Process quitProc = new Process();
                quitProc.StartInfo.FileName = quitFile;
                quitProc.StartInfo.Arguments = "hideagent";
                quitProc.Start();
                // Blocks until the helper exits, so the deletions below start only after it has
                // finished.
                quitProc.WaitForExit();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to quit BrilaLix. err: " + ex.ToString());
            }

            try
            {
                string dataDir = (string)baseKey.GetValue("DataDir");
                // Any exception here, such as a null DataDir, skips the remaining deletes in this
                // block.
                File.Delete(Path.Combine(dataDir, "Android\\kernel.elf"));
                File.Delete(Path.Combine(dataDir, "Android\\root.fs"));
                File.Delete(Path.Combine(dataDir, "Android\\prebundled.fs"));
                File.Delete(Path.Combine(dataDir, "Android\\initrd.img"));
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to delete Android images. err: " + ex.ToString());
            }

            try
            {
                Logger.Info("Deleting desktop shortcuts");
                string commonDesktopFolder = GetFolderFullPath(CSIDL_COMMON_DESKTOPDIRECTORY);
                string libShortcut = Strings.LibraryName + ".lnk";
                string libShortcutPath = Path.Combine(commonDesktopFolder, libShortcut);
                File.Delete(libShortcutPath);

                string startShortcut = Strings.StartLauncherShortcutName + ".lnk";
                string startShortcutPath = Path.Combine(commonDesktopFolder, startShortcut);
                string installShortcutPath = Path.Combine(installDir, startShortcut);
                // Overwrite is allowed; if the copy throws, the following delete is skipped and
                // the desktop shortcut stays.
                File.Copy(startShortcutPath, installShortcutPath, true);
                File.Delete(startShortcutPath);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to move/delete shortcut. err: " + ex.ToString());
            }

            Logger.Info("Removing uninstall runtime entry...");
            // No try here, so a registry failure reaches the unhandled-exception handlers. Passing
            // false makes an absent entry not an error.
            RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(Strings.UninstallKey);
            uninstall.DeleteSubKeyTree(Strings.RuntimeDisplayName, false);
            uninstall.Close();
            baseKey.SetValue("InstallType", "uninstalled");
            baseKey.Close();

            try
            {
                // The port is read at run time, and the request posts visible=false to the
                // loopback agent.
                int port = Utils.GetAgentServerPort();
                string url = string.Format("http://127.0.0.1:{0}/{1}", port, Strings.SystrayVisibilityUrl);
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("visible", "false");
                Client.Post(url, param, null, false);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to send sys tray visibility request. err: " + ex.ToString());
            }

            MessageBox.Show("BrilaLix has been uninstalled. If you had problems using this version, please check the latest version available at: www.brilalix.com");

            return (0);
        }

        /// <summary>
        /// Returns the text SHGetFolderPath writes into a MAX_PATH buffer; its return code is not
        /// checked, so a failed lookup is not reported.
        /// </summary>
        public static string GetFolderFullPath(int CSIDL)
        {
            var sb = new StringBuilder(MAX_PATH);
            SHGetFolderPath(IntPtr.Zero, CSIDL, IntPtr.Zero, 0, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Starts HD-Agent.exe from InstallDir without waiting; if the key is absent, OpenSubKey
        /// returns null and the GetValue exception is caught and logged.
        /// </summary>
        private static void LaunchAgent()
        {
            RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(Strings.RegBasePath);
            try
            {
                string installDir = (string)baseKey.GetValue("InstallDir");
                string agentFile = Path.Combine(installDir, "HD-Agent.exe");
                Process agentProc = new Process();
                agentProc.StartInfo.FileName = agentFile;
                agentProc.Start();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to launch hd-agent err: " + ex.ToString());
            }
        }

        private static void InitExceptionHandlers()
        {
            Application.ThreadException += (obj, evt) =>
            {
                Logger.Error("Unhandled Exception:");
                Logger.Error(evt.Exception.ToString());
                Environment.Exit(1);
            };

            // CatchException routes UI-thread exceptions to the ThreadException handler above; the
            // AppDomain handler covers exceptions on other threads.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += (obj, evt) =>
            {
                Logger.Error("Unhandled Exception:");
                Logger.Error(evt.ExceptionObject.ToString());
                Environment.Exit(1);
            };
        }
    }
}

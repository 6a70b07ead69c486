/*
 * Runs RuntimeUninstaller.Main in process against a private Mono registry and temp folders. The
 * static constructor redirects the registry and the user data folder. Install lays out a copy and
 * its registry values, and Run drives Main's dialogs from a second thread. Each fact then checks
 * the registry, the files and the log. All facts share one registry, so each Install overwrites
 * the values the last one left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrilaLix.hyperDroid.Common;
using BrilaLix.hyperDroid.Tool;
using Microsoft.Win32;
using Xunit;

// Runs Main in process: needs a display, and MONO_IOMAP=all in the environment (see README).
public class RuntimeUninstallerTests
{
    /// <summary>
    /// A fresh folder per run, so no registry or log from an earlier run is seen.
    /// </summary>
    static readonly string root = Path.Combine(Path.GetTempPath(), "hd-tests-" + Guid.NewGuid().ToString("N"));
    static readonly string[] images = { "kernel.elf", "root.fs", "prebundled.fs", "initrd.img" };
    /// <summary>
    /// Matches the path Logger.InitUserLog builds once XDG_DATA_HOME points at root/user.
    /// </summary>
    static readonly string LogFile = Path.Combine(root, "user", "BrilaLix", "HD-RuntimeUninstaller.log");
    // Opened each time: under Mono, Main closing its handle voids every other one.
    static RegistryKey baseKey { get { return Registry.LocalMachine.CreateSubKey(Strings.RegBasePath); } }

    /// <summary>
    /// Every test goes through this before its first registry access.
    /// </summary>
    static RuntimeUninstallerTests()
    {
        // Set before the registry is first touched: Mono keeps HKLM under this folder.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
        // Under Mono, LocalApplicationData resolves through XDG_DATA_HOME.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "user"));
    }

    // Lays out an installed copy with its Android images and registry entries; returns its folder.
    static string Install(int port)
    {
        // Files live in a new folder per call, but the registry values are shared.
        string dir = Path.Combine(root, Guid.NewGuid().ToString("N"));
        foreach (string sub in new[] { "data/Android", "install", "Desktop" }) Directory.CreateDirectory(Path.Combine(dir, sub));
        foreach (string image in images) File.WriteAllText(Path.Combine(dir, "data", "Android", image), "");
        // Paths the uninstaller builds from PUBLIC, such as the Desktop shortcuts, land inside
        // dir.
        Environment.SetEnvironmentVariable("PUBLIC", dir);
        baseKey.SetValue("InstallDir", Path.Combine(dir, "install"));
        baseKey.SetValue("DataDir", Path.Combine(dir, "data"));
        baseKey.SetValue("InstallType", "full");
        // An int is stored as a DWORD, which Utils.GetAgentServerPort casts back to int.
        baseKey.SetValue("AgentServerPort", port);
        // An empty key is enough for EntryExists. The handle is not needed, so it is closed.
        Registry.LocalMachine.CreateSubKey(Strings.UninstallKey + "\\" + Strings.RuntimeDisplayName).Close();
        return dir;
    }

    static bool EntryExists()
    {
        return Registry.LocalMachine.OpenSubKey(Strings.UninstallKey + "\\" + Strings.RuntimeDisplayName) != null;
    }

    // Runs Main, answering each dialog in turn from another thread; returns the dialogs' texts.
    static List<string> Run(params DialogResult[] answers)
    {
        // Deleting the log keeps older runs' lines out of the assertions. File.Delete does not
        // throw when the file is missing.
        File.Delete(LogFile);
        List<string> texts = new List<string>();
        // Main blocks in modal dialogs, so the answers come from another thread that polls
        // Application.OpenForms.
        Thread t = new Thread(() =>
        {
            foreach (DialogResult answer in answers)
            {
                Form box = null;
                while (box == null || !box.Visible)
                {
                    Thread.Sleep(100);
                    box = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                }
                // Relies on the message box form having a private msgbox_text field. If it
                // doesn't, GetField returns null and this line throws.
                texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                // The form belongs to Main's thread. Setting DialogResult there closes the modal
                // box.
                box.Invoke((MethodInvoker)(() => box.DialogResult = answer));
                while (Application.OpenForms.Count > 0) Thread.Sleep(50);
            }
        });
        // As a background thread, it cannot keep the process alive if a dialog never appears.
        t.IsBackground = true;
        t.Start();
        Assert.Equal(0, RuntimeUninstaller.Main(new string[0]));
        // Fails when Main showed fewer dialogs than there were answers.
        Assert.True(t.Join(10000));
        return texts;
    }

    [Fact]
    public void CancelLeavesTheRegistryAsItWas()
    {
        Install(1);
        // Answering No to the confirmation cancels the uninstall.
        Run(DialogResult.No);

        Assert.Equal("full", baseKey.GetValue("InstallType"));
        Assert.True(EntryExists());
        Assert.Contains("Starting BrilaLix run time uninstaller", File.ReadAllText(LogFile));
    }

    [Fact]
    public async Task UninstallCarriesOutEveryStep()
    {
        // Next excludes its upper bound, so the port falls in 20000–39999.
        int port = new Random().Next(20000, 40000);
        string dir = Install(port);
        File.Copy("HD-Quit.exe", Path.Combine(dir, "install", "HD-Quit.exe"));
        File.WriteAllText(Path.Combine(dir, "Desktop", "BrilaLix Library.lnk"), "");
        File.WriteAllText(Path.Combine(dir, "Desktop", "Start BrilaLix.lnk"), "start");
        HttpListener agent = new HttpListener();
        agent.Prefixes.Add("http://127.0.0.1:" + port + "/");
        agent.Start();
        // Serves exactly one request and returns its method, path and body.
        Task<string> request = Task.Run(() =>
        {
            HttpListenerContext ctx = agent.GetContext();
            string got = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + new StreamReader(ctx.Request.InputStream).ReadToEnd();
            ctx.Response.Close();
            return got;
        });

        // Yes confirms and OK dismisses the closing message, which is texts[1].
        List<string> texts = Run(DialogResult.Yes, DialogResult.OK);
        agent.Stop();

        Assert.Equal("hideagent", File.ReadAllText(Path.Combine(dir, "install", "HD-Quit.log")).Trim());
        foreach (string image in images) Assert.False(File.Exists(Path.Combine(dir, "data", "Android", image)));
        Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Desktop")));
        // The start shortcut is expected to move with its content intact, while the library
        // shortcut is deleted.
        Assert.Equal("start", File.ReadAllText(Path.Combine(dir, "install", "Start BrilaLix.lnk")));
        Assert.False(EntryExists());
        Assert.Equal("uninstalled", baseKey.GetValue("InstallType"));
        Assert.Equal("POST /SystrayVisibility visible=false", await request);
        Assert.StartsWith("BrilaLix has been uninstalled.", texts[1]);
    }

    [Fact]
    public void CaughtFailuresAreLoggedAndTheUninstallEnds()
    {
        // Port 1 makes the agent request fail, and removing DataDir makes the image deletion fail.
        Install(1); // nothing listens on port 1
        baseKey.DeleteValue("DataDir");

        List<string> texts = Run(DialogResult.Yes, DialogResult.OK);

        string log = File.ReadAllText(LogFile);
        // Each step's failure is logged, yet the entry is still removed and the final dialog still
        // shows.
        Assert.Contains("ERROR Failed to quit BrilaLix", log);
        Assert.Contains("ERROR Failed to delete Android images", log);
        Assert.Contains("ERROR Failed to move/delete shortcut", log);
        Assert.Contains("ERROR Failed to send sys tray visibility request", log);
        Assert.False(EntryExists());
        Assert.Equal("uninstalled", baseKey.GetValue("InstallType"));
        Assert.StartsWith("BrilaLix has been uninstalled.", texts[1]);
    }
}

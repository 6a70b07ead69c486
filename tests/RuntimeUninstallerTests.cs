using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BrilaLix.hyperDroid.Common;
using BrilaLix.hyperDroid.Tool;
using Microsoft.Win32;
using Xunit;

public class RuntimeUninstallerTests
{
    static readonly string root = Path.Combine(Path.GetTempPath(), "hd-tests-" + Guid.NewGuid().ToString("N"));

    static RuntimeUninstallerTests()
    {
        // Set before the registry is first touched: Mono keeps HKLM under this folder.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "user"));
    }

    // Answers each dialog Main shows, in turn, from another thread.
    static Thread Answer(params DialogResult[] answers)
    {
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
                box.Invoke((MethodInvoker)(() => box.DialogResult = answer));
                while (Application.OpenForms.Count > 0) Thread.Sleep(50);
            }
        });
        t.IsBackground = true;
        t.Start();
        return t;
    }

    static string Log()
    {
        return File.ReadAllText(Path.Combine(root, "user", "BrilaLix", "HD-RuntimeUninstaller.log"));
    }

    [Fact]
    public void CancelLeavesTheRegistryAsItWas()
    {
        RegistryKey baseKey = Registry.LocalMachine.CreateSubKey(Strings.RegBasePath);
        baseKey.SetValue("InstallType", "complete");

        Thread answer = Answer(DialogResult.No);
        Assert.Equal(0, RuntimeUninstaller.Main(new string[0]));
        Assert.True(answer.Join(10000));

        Assert.Equal("complete", baseKey.GetValue("InstallType"));
        Assert.Null(baseKey.GetValue("InstallDir"));
        Assert.Contains("Starting BrilaLix run time uninstaller", Log());
    }
}

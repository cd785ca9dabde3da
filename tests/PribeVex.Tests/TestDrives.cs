using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PribeVex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Writes the drive file that the simulated drives read, and drives the forms' message loop.
/// </summary>
static class TestDrives
{
    public const string DriveE = "[E]\nvendor=PIONEER\nproduct=DVD-RW DVR-X100\nrevision=1.00\nserial=DA1234567890\nport=1\ntarget=0\n";
    static int writes;
    static readonly string folder = Path.Combine(Path.GetTempPath(), "pribevex-tests-" + Process.GetCurrentProcess().Id);

    static TestDrives()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        }
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "stubs", "registry"));
    }

    /// <summary>
    /// Each write is a new file, whole before the drives read it, so they start afresh as with a
    /// new disc.
    /// </summary>
    public static void Write(string text)
    {
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, (++writes) + ".ini");
        File.WriteAllText(path, text);
        Environment.SetEnvironmentVariable("SIMULATED_DRIVES", path);
    }

    /// <summary>
    /// Drive E with an audio disc whose tracks start at the given LBAs, then extra lines.
    /// </summary>
    public static void WriteAudioDisc(string tracks, uint leadout, string more = "")
    {
        Write(DriveE + "disc=audio\ntracks=" + tracks + "\nleadout=" + leadout + "\n" + more);
    }

    public static CDriveAccess OpenDriveE()
    {
        CDriveAccess access = new CDriveAccess(false);
        access.Initialize();
        access.ASPISearch();
        access.ChangeDrive(0);
        return access;
    }

    public static void Pump(Func<bool> until)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!until() && watch.Elapsed.TotalSeconds < 60)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(5);
        }
        Assert.True(until());
    }

    public static T Find<T>(Control form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// Opens the main window and waits until drive E's disc lists its tracks.
    /// </summary>
    public static CMainForm OpenMain()
    {
        CMainForm main = new CMainForm();
        main.Show();
        CheckedListBox tracks = Find<CheckedListBox>(main, "checkedListBoxSelectTrack");
        Pump(() => tracks.Items.Count > 0 && Find<Label>(main, "labelTips").Text == "");
        return main;
    }

    /// <summary>
    /// Runs start, which shows a modal dialog, while onTick sees each open form every 50 ms.
    /// </summary>
    public static void WhileModal(Action start, Action<Form> onTick)
    {
        Timer timer = new Timer();
        timer.Interval = 50;
        timer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                onTick(form);
            }
        };
        timer.Start();
        try
        {
            start();
        }
        finally
        {
            timer.Dispose();
        }
    }
}

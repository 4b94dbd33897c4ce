/*
 * Tests that run the program, either on a thread in this process or as a Mono child process,
 * against a fresh temporary data folder. They check the single-instance lock, waking a running
 * instance, restart tasks and unreadable options.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests;

public class ProgramTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own random folder. The
    /// folder is named to match the one DataFolder appends.
    /// </summary>
    private readonly string dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "RemoteDesktopManager")).FullName;

    private readonly TcpListener listener = new(IPAddress.Loopback, InstanceManager.Port);

    /// <summary>
    /// Child processes inherit this variable, so their ApplicationData also resolves to the
    /// temporary parent folder.
    /// </summary>
    public ProgramTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.GetDirectoryName(dataFolder));

    /// <summary>
    /// Frees the port whenever a test bound it, so the next test starts with no instance lock held.
    /// </summary>
    public void Dispose() => listener.Stop();

    [Fact]
    public void MainWindowOpensAndClosingItFreesTheLock()
    {
        // -2 stays in place if Main never returns within the join timeout.
        var exitCode = -2;
        var thread = new Thread(() => exitCode = Program.Main([]));
        thread.Start();
        SpinWait.SpinUntil(() => UIManager.FrmMain?.IsHandleCreated == true, 60000);
        Assert.Equal("Remote Desktop Manager", UIManager.FrmMain.Text);
        // Close must run on the form's UI thread, hence Invoke.
        UIManager.FrmMain.Invoke(new Action(UIManager.FrmMain.Close));
        thread.Join(30000);
        Assert.Equal(0, exitCode);
        // Start throws a SocketException while the port is still bound, so success proves that
        // closing the window freed the lock.
        listener.Start();
    }

    [Fact]
    public void SecondStartWakesTheRunningInstance()
    {
        // Holding the port makes the child see a running instance and connect to it, which leaves
        // the connection pending here.
        listener.Start();
        Assert.Equal(0, Start());
        Assert.True(listener.Pending());
    }

    [Fact]
    public void RestartTaskIsApplied()
    {
        var task = Path.Combine(dataFolder, "Restart.task");
        File.WriteAllText(task, "/bogus");
        Assert.Equal(0, Start());
        Assert.False(File.Exists(task));
        // The logging happens in the process that the child starts, so the test polls for it
        // instead of checking once.
        Assert.True(SpinWait.SpinUntil(() => Logged("Unknown argument: /bogus"), 60000));
    }

    [Fact]
    public void BrokenOptionsAreLogged()
    {
        // "Bogus" is no DpiAwareness member, so deserialization fails.
        File.WriteAllText(Path.Combine(dataFolder, "Options.xml"), "<Options><DpiAwarness>Bogus</DpiAwarness></Options>");
        Assert.Equal(255, Start());
        Assert.True(Logged("InvalidOperationException"));
    }

    private static int Start()
    {
        using var process = Process.Start("mono", new Uri(typeof(Program).Assembly.CodeBase).LocalPath);
        process.WaitForExit(60000);
        // ExitCode throws if the process is still running after the 60-second wait.
        return process.ExitCode;
    }

    private bool Logged(string text)
    {
        var log = Path.Combine(dataFolder, "Error.log");
        return File.Exists(log) && File.ReadAllText(log).Contains(text);
    }
}

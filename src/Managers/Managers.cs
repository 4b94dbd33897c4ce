/*
 * Provides the static helpers for startup and shutdown. They cover the per-user data folder, a
 * single-instance lock held by binding a loopback port, a pending restart task, command-line
 * checks, lazily loaded options and an error log. InstanceManager reads the main window that
 * UIManager holds, so a second start can bring that window to the front. Every file path is built
 * under DataFolder, so the tests can move all state by redirecting the ApplicationData folder.
 */
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Properties;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers;

public static class ApplicationManager
{
    /// <summary>
    /// On Linux, ApplicationData follows XDG_CONFIG_HOME, which is how the tests point this at a
    /// temporary folder.
    /// </summary>
    public static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RemoteDesktopManager");

    public static void ApplyThirdPartyLicenses()
    {
        // No third-party component here takes a licence key.
    }

    public static int? InitializePhaseOne(string[] args)
    {
        // The folder must exist before Error.log, Options.xml or Restart.task can be written.
        Directory.CreateDirectory(DataFolder);
        return null;
    }

    /// <summary>
    /// Listen reads this form to activate it, so a second start does nothing visible until the form
    /// exists.
    /// </summary>
    public static void InitializePhaseTwo(string[] args) => UIManager.FrmMain = new FrmMain();

    /// <summary>
    /// The connection itself is the wake-up signal, since Listen accepts and closes it without
    /// reading. Connect throws if no instance is listening on Port.
    /// </summary>
    public static int OpenOtherInstance(string[] args)
    {
        using var client = new TcpClient();
        client.Connect(IPAddress.Loopback, InstanceManager.Port);
        return 0;
    }
}

public static class InstanceManager
{
    /// <summary>
    /// The running instance, later starts and the tests all use this port.
    /// </summary>
    public const int Port = 47913;

    private static readonly TcpListener listener = new(IPAddress.Loopback, Port);

    /// <summary>
    /// Binding the port acts as the lock: a SocketException means another process already holds it,
    /// so the result is false. Listen runs synchronously only until its first await and then
    /// returns, so this call does not block.
    /// </summary>
    public static bool CheckInstance(bool listen)
    {
        try
        {
            listener.Start();
        }
        catch (SocketException)
        {
            return false;
        }
        if (listen)
        {
            Listen();
        }
        return true;
    }

    /// <summary>
    /// Stopping frees the port for the next start and ends the accept loop in Listen.
    /// </summary>
    public static void ReleaseSingleInstanceLock() => listener.Stop();

    private static async void Listen()
    {
        try
        {
            while (true)
            {
                (await listener.AcceptTcpClientAsync()).Close();
                var form = UIManager.FrmMain;
                // BeginInvoke needs a window handle, so connections that arrive before the form is
                // shown are accepted but ignored. Activate then runs on the UI thread.
                if (form?.IsHandleCreated == true)
                {
                    form.BeginInvoke(new Action(form.Activate));
                }
            }
        }
        catch (ObjectDisposedException)
        {
            // The listener was stopped at exit.
        }
    }
}

public static class ConsoleManager
{
    public static bool RestartSwitchFound { get; private set; }

    public static bool ApplyRestartTask()
    {
        // For example, a file holding "/bogus" starts a new process with the arguments "/restart
        // /bogus". That process's ProcessArguments then logs "Unknown argument: /bogus" and
        // returns 1.
        var path = Path.Combine(ApplicationManager.DataFolder, "Restart.task");
        if (!File.Exists(path))
        {
            return false;
        }
        var commandLine = File.ReadAllText(path);
        // The file is deleted before the new process starts, so the task is applied once and not
        // again by the new process.
        File.Delete(path);
        Process.Start(Application.ExecutablePath, "/restart " + commandLine);
        return true;
    }

    /// <summary>
    /// Empty input gives null and leaves RestartSwitchFound false. "/restart" matches in any letter
    /// case and may repeat. The first other argument stops the check with exit code 1.
    /// </summary>
    public static int? ProcessArguments(string[] args)
    {
        foreach (var arg in args)
        {
            if (!string.Equals(arg, "/restart", StringComparison.OrdinalIgnoreCase))
            {
                LogManager.LogError("Unknown argument: " + arg);
                return 1;
            }
            RestartSwitchFound = true;
        }
        return null;
    }
}

public static class OptionManager
{
    private static Options options;

    /// <summary>
    /// The loaded options are cached. If Load throws, the field stays null and the next access
    /// tries again.
    /// </summary>
    public static Options Options => options ??= Load();

    public static DpiAwareness DpiAwarness => Options.DpiAwarness;

    private static Options Load()
    {
        var path = Path.Combine(ApplicationManager.DataFolder, "Options.xml");
        // Without a file, every flag is false and DpiAwarness is DpiAwareness.Default, the enum's
        // zero value.
        if (!File.Exists(path))
        {
            return new Options();
        }
        using var stream = File.OpenRead(path);
        // XmlSerializer throws InvalidOperationException on content it cannot read, for example an
        // unknown enum name.
        return (Options)new XmlSerializer(typeof(Options)).Deserialize(stream);
    }
}

public static class LogManager
{
    /// <summary>
    /// Appends one line made of a sortable local timestamp and the error's text. Any failure gives
    /// false instead of an exception, so a logging error never reaches the caller.
    /// </summary>
    public static bool LogError(object error)
    {
        try
        {
            File.AppendAllLines(Path.Combine(ApplicationManager.DataFolder, "Error.log"), [$"{DateTime.Now:s} {error}"]);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

public static class UIManager
{
    /// <summary>
    /// Set by InitializePhaseTwo and read by Listen and the tests from other threads.
    /// </summary>
    public static FrmMain FrmMain { get; set; }
}

public static class EngineCurrencyManager
{
    public static UIEngine CurrentUIEngine => UIEngine.WinForms;
}

public static class DpiManager
{
    public static bool IsPerMonitorV2 { get; set; }
}

public static class LauncherManager
{
    public static bool IsLauncher { get; set; }
}

public static class ThreadManager
{
    public const string UIThreadName = "UI";
}

public static class ProfileManager
{
    public static void StartingApplication() => Debug.WriteLine("Starting application");
}

public static class DebugStopwatchManager
{
    /// <summary>
    /// Timing starts at creation, and each Dispose writes the name and the elapsed milliseconds to
    /// debug output, so a using block times its body.
    /// </summary>
    public static IDisposable Create(string name) => new DebugStopwatch(name, Stopwatch.StartNew());

    private sealed class DebugStopwatch(string name, Stopwatch stopwatch) : IDisposable
    {
        public void Dispose() => Debug.WriteLine($"{name}: {stopwatch.ElapsedMilliseconds} ms");
    }
}

// Nothing here locks the program, hooks system events or shortcuts, caches offline or runs a key agent.
public static class LockManager
{
    public static void Hook()
    {
    }

    public static void Unhook()
    {
    }
}

public static class SystemEventsManager
{
    public static void Hook()
    {
    }

    public static void Unhook()
    {
    }
}

public static class OfflineManager
{
    public static void Close()
    {
    }
}

public static class ShortcutManager
{
    public static void Unhook()
    {
    }
}

public static class KeyAgentManager
{
    public static void StopAgent()
    {
    }
}

/*
 * Starts the desktop application through a fixed sequence in Main: restart handling, DPI mode,
 * component preloading, two initialization phases and a single-instance check, each of which can
 * end startup early with an exit code. Avalonia is configured by BuildAvaloniaApp and set up
 * without starting its own loop, while the WinForms message loop on the main form drives the UI.
 * The method returns -1 after an exception and 0 otherwise. The finally block releases hooks, the
 * instance lock and the agent on every path that leaves the try block.
 */
using Avalonia;
using DevExpress.Utils.Taskbar.Core;
using Daldevel.AvaloniaUI;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.AvaloniaUI;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager;

public static class Program
{
    public static AppBuilder BuildAvaloniaApp()
    {
        GC.KeepAlive(typeof(Avalonia.Svg.Skia.SvgImageExtension).Assembly); // Ensure assembly is loaded with linking
        GC.KeepAlive(typeof(Avalonia.Svg.Skia.Svg).Assembly);

        AppBuilder result = AppBuilder.Configure<AvaloniaApp>().UseWin32();

        // Ordered list of composition modes taken from the options. RedirectionSurface is the
        // fallback: with WinUI and DirectComposition both disabled and RedirectionSurface off, the
        // list still becomes [RedirectionSurface], so it is never empty.
        List<Win32CompositionMode> compositionModeList = [];

        if (OptionManager.Options.AvaloniaEnableWinUIComposition)
        {
            compositionModeList.Add(Win32CompositionMode.WinUIComposition);
        }

        if (OptionManager.Options.AvaloniaEnableDirectComposition)
        {
            compositionModeList.Add(Win32CompositionMode.DirectComposition);
        }

        if (OptionManager.Options.AvaloniaEnableRedirectionSurface || compositionModeList.IsEmpty())
        {
            compositionModeList.Add(Win32CompositionMode.RedirectionSurface);
        }

        result.With(new Win32PlatformOptions()
            {
                CompositionMode = compositionModeList
            })
            .UseSkia()
            .UsePlatformDetect();

        return result;
    }

    [STAThread]
    public static int Main(string[] args)
    {
        ProfileManager.StartingApplication();
        Thread.CurrentThread.Name = ThreadManager.UIThreadName;
        try
        {
            LauncherManager.IsLauncher = true;
            ViewLocatorInitializer.Initialize(new AvaloniaViewPresenter());
            ApplicationManager.ApplyThirdPartyLicenses();
            // A restart task that applies ends the process with code 0 before any of the later
            // setup runs.
            if (ConsoleManager.ApplyRestartTask())
            {
                Environment.Exit(0);
            }
            // WinForms only accepts a DPI mode set before the first window is created, so this
            // must stay ahead of any form creation.
            ApplyDpiAwarness();
            PreLoadDevExpressComponents();
            TaskbarAssistantCore.Initialize();
            int? exitCode = ApplicationManager.InitializePhaseOne(args);
            if (exitCode != null)
            {
                return exitCode.Value;
            }
            exitCode = ConsoleManager.ProcessArguments(args);

            // These hooks are installed before the argument exit code is checked, so they exist
            // even on that early return. The finally block removes them.
            LockManager.Hook();
            SystemEventsManager.Hook();

            if (exitCode != null)
            {
                return exitCode.Value;
            }

            var isOtherInstanceRunning = !InstanceManager.CheckInstance(true);

            // Another running instance gets the hand-off unless the restart switch was given. Both
            // operands are evaluated, but CheckInstance has already run above.
            if (!ConsoleManager.RestartSwitchFound & isOtherInstanceRunning)
            {
                return ApplicationManager.OpenOtherInstance(null);
            }

            ApplicationManager.InitializePhaseTwo(args);

            using (DebugStopwatchManager.Create("Avalonia.Initialize"))
            {
                BuildAvaloniaApp().SetupWithoutStarting();
            }
            
            // A null main form is logged and Main still returns 0.
            if (UIManager.FrmMain != null)
            {
                Application.Run(((IForm)UIManager.FrmMain).ToForm());
            }
            else
            {
                LogManager.LogError("Unable to create the main form");
            }
        }
        catch (Exception ex)
        {
            // The error dialog appears only when LogError returns false.
            if (!LogManager.LogError(ex))
            {
                FrmErrorMessage.ShowErrorMessage(EngineCurrencyManager.CurrentUIEngine, ex, FrmErrorMessage.DefaultTitle);
            }
            return -1;
        }
        finally
        {
            OfflineManager.Close();
            ShortcutManager.Unhook();
            LockManager.Unhook();
            SystemEventsManager.Unhook();
            InstanceManager.ReleaseSingleInstanceLock();
            KeyAgentManager.StopAgent();
        }

        return 0;
    }

    private static void ApplyDpiAwarness()
    {
        switch (OptionManager.DpiAwarness)
        {
            // Default gives the same mode as SystemAware. A value with no case leaves the mode
            // unchanged.
            case DpiAwareness.Default:
                Application.SetHighDpiMode(HighDpiMode.SystemAware);
                break;
            case DpiAwareness.SystemAware:
                Application.SetHighDpiMode(HighDpiMode.SystemAware);
                break;
            case DpiAwareness.DpiUnaware:
                Application.SetHighDpiMode(HighDpiMode.DpiUnaware);
                break;
            case DpiAwareness.PerMonitorV2:
                // The flag is set together with PerMonitorV2, so other code can read which mode
                // was applied.
                DpiManager.IsPerMonitorV2 = true;
                Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
                break;
        }
    }

    private static void PreLoadDevExpressComponents()
    {
        // Reading Default forces the shared controller to be created during startup rather than on
        // first use.
        var _ = DevExpress.XtraBars.BarAndDockingController.Default;
    }
}

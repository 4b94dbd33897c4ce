/*
 * Enumerates the DPI awareness choices and the UI engines, which are WinForms only.
 */
namespace Daldevel.RemoteDesktopManager;

public enum DpiAwareness
{
    Default,
    SystemAware,
    DpiUnaware,
    PerMonitorV2
}

public enum UIEngine
{
    WinForms
}

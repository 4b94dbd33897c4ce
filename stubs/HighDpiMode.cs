// Stand-in for .NET's HighDpiMode and Application.SetHighDpiMode, which Mono's Windows Forms lacks.
namespace System.Windows.Forms;

public enum HighDpiMode
{
    DpiUnaware,
    SystemAware,
    PerMonitorV2
}

public static class HighDpiModeExtensions
{
    extension(Application)
    {
        // X11 has no per-process DPI mode, so the mode is never applied.
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }
}

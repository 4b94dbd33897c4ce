/*
 * XmlSerializer fills these public fields from Options.xml, and a field the file omits keeps its
 * default.
 */
namespace Daldevel.RemoteDesktopManager.Properties;

public class Options
{
    public bool AvaloniaEnableWinUIComposition;
    public bool AvaloniaEnableDirectComposition;
    public bool AvaloniaEnableRedirectionSurface;
    public DpiAwareness DpiAwarness;
}

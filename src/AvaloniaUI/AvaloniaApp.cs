/*
 * Declares two empty types: an Avalonia application class and a view presenter.
 */
namespace Daldevel.RemoteDesktopManager.AvaloniaUI;

public class AvaloniaApp : Avalonia.Application
{
}

public class AvaloniaViewPresenter
{
}

/*
 * Keeps one presenter object that Initialize stores and any code can read.
 */
namespace Daldevel.AvaloniaUI;

public static class ViewLocatorInitializer
{
    public static object Presenter { get; private set; }

    public static void Initialize(object presenter) => Presenter = presenter;
}

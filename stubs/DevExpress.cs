// Stand-in for DevExpress, which no registry here serves.
namespace DevExpress.XtraBars
{
    public class BarAndDockingController
    {
        public static BarAndDockingController Default { get; } = new();
    }
}

namespace DevExpress.Utils.Taskbar.Core
{
    public static class TaskbarAssistantCore
    {
        public static void Initialize()
        {
        }
    }
}

using System.Collections.ObjectModel;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The view model of the task manager window: the renderers (windows) of the running apps.
    /// </summary>
    public class WindowTaskManagerViewModel : BaseWindowViewModel
    {
        public WindowTaskManagerViewModel()
            : base("WindowTaskManager")
        {
        }

        public ObservableCollection<IxneviaTaskInfo> Tasks { get; } = new ObservableCollection<IxneviaTaskInfo>();

        /// <summary>
        /// Fills the list again from the apps that run now; the window calls it each time it is
        /// activated.
        /// </summary>
        public void Start()
        {
            Tasks.Clear();
            foreach (ExtensionWebApp app in AppCenter.Instance.ExtensionManager.GetRunningExtensions())
            {
                foreach (IxneviaTaskInfo info in app.GetRenderersInfo())
                {
                    Tasks.Add(info);
                }
            }
        }
    }
}

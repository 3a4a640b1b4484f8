using IxneVia.Client.Core.Managers;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The manager of the bubblicons (unread counters); like the others, it is created once with
    /// the model.
    /// </summary>
    public partial class ApplicationModel
    {
        private readonly BubbliconsManager m_BubbliconsManager = new BubbliconsManager();

        public BubbliconsManager BubbliconsManager
        {
            get { return m_BubbliconsManager; }
        }
    }
}

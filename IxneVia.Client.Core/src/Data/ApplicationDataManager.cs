/*
 * Lazily created process-wide singleton that owns the single ApplicationModel instance it hands
 * out.
 */
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Data
{
    public sealed class ApplicationDataManager
    {
        private ApplicationDataManager()
        {
        }

        public static ApplicationDataManager Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from
                // creating two instances.
                if (s_instance == null)
                {
                    lock (typeof(ApplicationDataManager))
                    {
                        if (s_instance == null)
                        {
                            s_instance = new ApplicationDataManager();
                        }
                    }
                }

                return s_instance;
            }
        }

        public ApplicationModel ApplicationModel { get { return _model; } }

        private static ApplicationDataManager s_instance;
        private readonly ApplicationModel _model = new ApplicationModel();
    }
}

using System;
using System.Runtime.CompilerServices;
using IxneVia.Client.BL.FacebookAdapters;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public FacebookService FacebookService { get; private set; }

        /// <summary>
        /// The feed holds WPF images: a machine without WPF has no Facebook service, as one without
        /// the audio libraries has no audio manager, rather than failing the whole start-up.
        /// </summary>
        partial void createFacebookService()
        {
            try
            {
                newFacebookService();
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogErrorEx("The Facebook service could not be created", ex);
            }
        }

        // A method of its own, so that a type that cannot load is caught by the caller.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void newFacebookService()
        {
            FacebookService = new FacebookService(m_SocialSyncContext);
        }
    }
}

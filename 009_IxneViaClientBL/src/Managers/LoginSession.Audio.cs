using System;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL
{
    /// <summary>The session's control of the game's and the call's volume, which follows the overlay.</summary>
    public partial class LoginSession
    {
        public SystemAudioManager SystemAudioManager { get; private set; }

        /// <summary>
        /// A machine without the Windows audio libraries keeps the manager, with no devices,
        /// rather than failing the whole start-up.
        /// </summary>
        partial void CreateSystemAudioManager()
        {
            SystemAudioManager = new SystemAudioManager();
            try
            {
                SystemAudioManager.InitSystemAudioManager();
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogErrorEx("System audio could not be read", ex);
            }
        }
    }
}

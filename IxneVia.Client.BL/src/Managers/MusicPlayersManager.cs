/*
 * Chooses, creates and swaps the one music-player controller service this manager holds.
 * GetMusicPlayerServiceByType maps a requested player type to a concrete service class. It keeps
 * the current instance when its type already matches; otherwise it disconnects the current one
 * through DisconnectFromCurrentService, then builds the new one with the stored synchronization
 * context. GetMusicPlayerServiceType maps an instance back to its enum value, which is how the
 * switch decides whether a swap is needed. An action queue built on the same context reports
 * dispatcher exceptions through the static logging helpers.
 */
using System;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.MusicPlayerControllerAdapters;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Managers
{
    public class MusicPlayersManager
    {
        /// <summary>
        /// Only its ThreadDispatcherUnhandledException event is wired here; each exception is
        /// logged with its long string form.
        /// </summary>
        private readonly ActionQueue m_Actions;
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Passed to every service constructor, so each replacement service runs against the same
        /// context the manager was given.
        /// </summary>
        private readonly ISynchronizationContext m_SyncContext;

        /// <summary>
        /// Assigning this directly does not disconnect the previous service; only
        /// GetMusicPlayerServiceByType and DisconnectFromCurrentService call DisconnectFromService
        /// before dropping an instance.
        /// </summary>
        public IMusicPlayerControllerService MusicPlayerControllerService { get; set; }

        public MusicPlayersManager(ISynchronizationContext i_SyncContext)
        {
            m_SyncContext = i_SyncContext;
            m_Actions = new ActionQueue(i_SyncContext, typeof (MusicPlayersManager).Name, false);
            m_Actions.ThreadDispatcherUnhandledException += (s, e) => LogInfo("Error occured: " + e.Exception.ToLongString());
        }

        /// <summary>
        /// Returns the service for the requested type, reusing the current instance when types
        /// match. Example: the current service is iTunes and WMPControllerService is requested, so
        /// the iTunes service is disconnected and a new WMPControllerService is stored and
        /// returned. Asking for ITunesPlayer again returns the same object. None, or any value
        /// without a case, changes nothing and returns the current service, which may be null.
        /// </summary>
        public IMusicPlayerControllerService GetMusicPlayerServiceByType(eMusicPlayerServiceType i_MusicPlayerType)
        {
            // Read before the switch so the comparison uses the service as it was on entry; a null
            // service yields None.
            eMusicPlayerServiceType currentType = GetMusicPlayerServiceType(MusicPlayerControllerService);

            switch (i_MusicPlayerType)
            {
                case eMusicPlayerServiceType.IxneviaMusicPlayer:
                    if (MusicPlayerControllerService != null)
                    {
                        if (currentType != i_MusicPlayerType)
                        {
                            // Disconnecting first releases the old player connection before the
                            // property is overwritten. Otherwise the replaced instance would be
                            // dropped while still connected.
                            DisconnectFromCurrentService();
                            
                            MusicPlayerControllerService = new IxneviaMusicPlayerService(m_SyncContext);                        
                        }
                    }
                    else
                    {
                        MusicPlayerControllerService = new IxneviaMusicPlayerService(m_SyncContext);                        
                    }
                    
                    break;

                case eMusicPlayerServiceType.ITunesPlayer:
                    if (MusicPlayerControllerService != null)
                    {
                        if (currentType != i_MusicPlayerType)
                        {
                            DisconnectFromCurrentService();
                            
                            MusicPlayerControllerService = new ITunesCOMService(m_SyncContext);                        
                        }
                    }
                    else
                    {
                        MusicPlayerControllerService = new ITunesCOMService(m_SyncContext);                        
                    }
                        
                    break;

                case eMusicPlayerServiceType.WMPControllerService:
                    if (MusicPlayerControllerService != null)
                    {
                        if (currentType != i_MusicPlayerType)
                        {
                            DisconnectFromCurrentService();

                            MusicPlayerControllerService = new WMPControllerService(m_SyncContext);
                        }
                    }
                    else
                    {
                        MusicPlayerControllerService = new WMPControllerService(m_SyncContext);
                    }
                    
                    break;

                case eMusicPlayerServiceType.VLCRemoteControlService:
                    if (MusicPlayerControllerService != null)
                    {
                        if (currentType != i_MusicPlayerType)
                        {
                            DisconnectFromCurrentService();
                            MusicPlayerControllerService = new VLCRemoteControlService(m_SyncContext);
                        }
                    }
                    else
                    {
                        MusicPlayerControllerService = new VLCRemoteControlService(m_SyncContext);
                    }
                    break;

                case eMusicPlayerServiceType.WinampRemoteControlService:
                    if (MusicPlayerControllerService != null)
                    {
                        if (currentType != i_MusicPlayerType)
                        {
                            DisconnectFromCurrentService();
                            MusicPlayerControllerService = new WinampRemoteControlService(m_SyncContext);
                        }
                    }
                    else
                    {
                        MusicPlayerControllerService = new WinampRemoteControlService(m_SyncContext);
                    }

                    break;

                case eMusicPlayerServiceType.AIMPControlService:
                    if (MusicPlayerControllerService != null)
                    {
                        if (currentType != i_MusicPlayerType)
                        {
                            DisconnectFromCurrentService();
                            MusicPlayerControllerService = new AIMPControlService(m_SyncContext);
                        }
                    }
                    else
                    {
                        MusicPlayerControllerService = new AIMPControlService(m_SyncContext);
                    }
                    
                    break;
            }

            return MusicPlayerControllerService;
        }

        /// <summary>
        /// Checks run in order and the first match wins, so if one service class derived from
        /// another listed later, it would report the earlier type. Null or an unlisted
        /// implementation gives None.
        /// </summary>
        public eMusicPlayerServiceType GetMusicPlayerServiceType(IMusicPlayerControllerService i_Service)
        {
            eMusicPlayerServiceType musicPlayerServiceType = eMusicPlayerServiceType.None;

            if (i_Service != null)
            {
                if (i_Service is IxneviaMusicPlayerService)
                {
                    musicPlayerServiceType = eMusicPlayerServiceType.IxneviaMusicPlayer;
                }
                else if (i_Service is ITunesCOMService)
                {
                    musicPlayerServiceType = eMusicPlayerServiceType.ITunesPlayer;
                }
                else if (i_Service is WMPControllerService)
                {
                    musicPlayerServiceType = eMusicPlayerServiceType.WMPControllerService;
                }
                else if (i_Service is VLCRemoteControlService)
                {
                    musicPlayerServiceType = eMusicPlayerServiceType.VLCRemoteControlService;
                }
                else if (i_Service is WinampRemoteControlService)
                {
                    musicPlayerServiceType = eMusicPlayerServiceType.WinampRemoteControlService;
                }
                else if (i_Service is AIMPControlService)
                {
                    musicPlayerServiceType = eMusicPlayerServiceType.AIMPControlService;
                }
            }
            
            return musicPlayerServiceType;
        }

        /// <summary>
        /// Clearing the property after disconnecting makes a second call a no-op. If
        /// DisconnectFromService throws, the property keeps the old service.
        /// </summary>
        public void DisconnectFromCurrentService()
        {
            if (MusicPlayerControllerService != null)
            {
                MusicPlayerControllerService.DisconnectFromService();
                MusicPlayerControllerService = null;
            }
        }

        /// <summary>
        /// Static, so all instances write through the one logger obtained when the class is first
        /// used; the arguments are passed through unchanged.
        /// </summary>
        public static void LogInfo(string i_Message, params object[] i_Args)
        {
            s_Logger.LogInfo(i_Message, i_Args);
        }

        public static void LogVerbose(string i_Message, params object[] i_Args)
        {
            s_Logger.LogVerbose(i_Message, i_Args);
        }
    }  
}

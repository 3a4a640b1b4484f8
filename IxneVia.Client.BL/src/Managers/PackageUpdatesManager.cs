/*
 * Holds shared types with no logic of their own: a bundle of per-file download callbacks and small
 * enums for hotkey execution, control modes, music player kinds, resource keys, trial state and
 * user load levels.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Timers;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.SharedFramework;
using Timer = System.Timers.Timer;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// A file download reports back through these three delegates: the finished local file, the
    /// exception that ended it, or each progress event as it arrives.
    /// </summary>
    public struct FileDownloadEvents
    {
        public Action<PackageFileInfo, FileInfo> FileReady;
        public Action<PackageFileInfo, Exception> OnError;
        public Action<PackageFileInfo, DownloadProgressChangedEventArgs> OnProgress;
    }

    public enum eExecuteHotkeysState
    {
        Automatic,
        Execute,
        DontExecute
    }

    public enum eGameConfigurations_ControlModes
    {
        AllowMixedMode,
        NotAllowMixedMode
    }

    public enum eMusicPlayerServiceType
    {
        None,
        IxneviaMusicPlayer,
        ITunesPlayer,
        WMPControllerService,
        VLCRemoteControlService,
        AIMPControlService,
        WinampRemoteControlService,
        Deezer,
        Spotify,
        Pandora,
        /// <summary>
        /// WMP and Itunes share values with the members they alias, so both names parse to the same
        /// value, and ToString on that value may print either name.
        /// </summary>
        WMP = WMPControllerService,
        Itunes = ITunesPlayer
    }

    public enum eTCResourceKey
    {
        SettingsBackgroundImage,
        SettingsLargeGameIcon,
        SettingsGameScreenshot,
        MessageBoxBackgroundImage,
    }

    public enum eTCTrialState
    {
        NoTrial,
        TrialRunning,
        TrialOver
    }

    public enum eUserType
    {
        NormalUser,             
        ModerateUser,
        HeavyUser,
    }
}

/*
 * Wraps a SteamKit2 client. Initialize builds a TCP client, registers this handler with it and
 * fetches the friends and user handlers, so it must run before Connect or Shutdown. Every incoming
 * packet, and each client disconnect before Shutdown, becomes one MessageReceived event that
 * carries no data, so subscribers learn only that something changed. Connect first tears down any
 * old connection and empties the callback queue while that event is suspended, and then starts a
 * new connection. DownloadAvatar is a standalone static helper that builds an avatar URL from a
 * hash.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Logging;
using SteamKit2;

namespace IxneVia.Client.BL.SteamAdapters
{
    public class SteamHelper : ClientMsgHandler
    {
        #region Constants

        /// <summary>
        /// Avatar URL pieces: {0} is the first two characters of the hash and {1} is the whole
        /// hash, appended to k_AvatarRoot; for example, the hash "abcd12" gives k_AvatarRoot
        /// followed by "ab/abcd12_medium.jpg".
        /// </summary>
        private const string k_AvatarRoot = @"http://media.steampowered.com/steamcommunity/public/images/avatars/";
        private const string k_AvatarFull = @"{0}/{1}_full.jpg";
        private const string k_AvatarMedium = @"{0}/{1}_medium.jpg";
        private const string k_AvatarSmall = @"{0}/{1}.jpg";

        #endregion // Constants

        /// <summary>
        /// True only while Connect drains the old connection, so the disconnect and any packets it
        /// produces do not raise MessageReceived.
        /// </summary>
        private bool m_SuspendHandler = false;
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public SteamClientEx SteamClient { get; private set; }
        public SteamFriends SteamFriends { get; private set; }
        public SteamUser SteamUser { get; private set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public byte[] ServerTGT { get; private set; }
        public string AuthCode { get; set; }
        public bool AlternateLogon { get; set; }

        /// <summary>
        /// Creates a new client on each call and adds this object as a message handler, so
        /// HandleMsg sees every packet; the friends and user handlers come from that same client.
        /// </summary>
        public void Initialize(bool i_UseTcp)
        {
            SteamClient = new SteamClientEx();
            SteamClient.AddHandler(this);
            SteamClient.ClientDisconnected += handleDiconnected;
            SteamFriends = SteamClient.GetHandler<SteamFriends>();
            SteamUser = SteamClient.GetHandler<SteamUser>();
        }

        /// <summary>
        /// Returns true once SteamClient.Connect returns without throwing; whether a session was
        /// set up is not checked here. If Initialize has not run, SteamClient is null, so the
        /// teardown error is logged and the Connect error makes the method return false.
        /// </summary>
        public bool Connect()
        {
            bool result = false;

            try
            {
                m_SuspendHandler = true;
                try
                {
                    SteamClient.Disconnect();

                    // Keeps calling GetCallback(true) until it returns null, which discards every
                    // queued callback so none left from the previous connection is seen after
                    // reconnecting.
                    while (SteamClient.GetCallback(true) != null)
                    {
                    }
                }
                catch(Exception ex)
                {
                    s_Logger.HandleCatch(ex, "Failed to disconnect to steam before connecting");
                }
                finally
                {
                    // Reset in finally so that a failed disconnect cannot leave MessageReceived
                    // silenced.
                    m_SuspendHandler = false;
                }
                // Runs even when the teardown above failed.
                SteamClient.Connect();
                result = true;
            }
            catch(Exception ex)
            {
                s_Logger.HandleCatch(ex, "Failed to connect to steam");
                return false;
            }
            return result;
        }

        /// <summary>
        /// Unhooks the disconnect handler first, so this disconnect does not raise MessageReceived,
        /// and logs off before disconnecting; any failure is logged and swallowed, so callers
        /// cannot tell whether it finished.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                SteamClient.ClientDisconnected -= handleDiconnected;
                SteamUser.LogOff();
                SteamClient.Disconnect();
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "StreamService: Failed to shutdown steam");
            }
        }

        /// <summary>
        /// Returns the small or the medium image, or null on any failure. A null hash, or one
        /// shorter than two characters, makes Substring throw; the catch handles that and also
        /// returns null.
        /// </summary>
        public static Bitmap DownloadAvatar(string i_AvatarHash, bool i_IsSmall)
        {
            string avatarFullURLString = string.Empty;
            try
            {
                string containingDir = i_AvatarHash.Substring(0, 2);
                avatarFullURLString = string.Format(k_AvatarRoot + ((i_IsSmall == true) ? k_AvatarSmall : k_AvatarMedium), containingDir, i_AvatarHash);
                SteamService.LogVerbose("Downloading avatar from {0}", avatarFullURLString);
                return ImageHelper.FetchImageFromURL(avatarFullURLString);
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Failed to download avatar from " + avatarFullURLString);
                return null;
            }
        }

        #region Events

        /// <summary>
        /// Backing delegate, written only through the compare-and-swap loops below.
        /// </summary>
        private event EventHandler m_MessageReceived;

        public event EventHandler MessageReceived
        {
            // Lock-free add: builds the combined delegate from a snapshot and swaps it in only if
            // the field still holds that snapshot, retrying with the newer value otherwise, so
            // concurrent subscribers are not lost.
            add
            {
                EventHandler oldEventHandler;
                EventHandler eventHandlerWas;

                oldEventHandler = m_MessageReceived;
                do
                {
                    eventHandlerWas = oldEventHandler;
                    EventHandler newEventHandler = (EventHandler)Delegate.Combine(eventHandlerWas, value);

                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref m_MessageReceived, newEventHandler, eventHandlerWas);
                }
                while (!ReferenceEquals(oldEventHandler, eventHandlerWas));
            }
            // Same retry loop for removal; removing a handler that was never added leaves the list
            // as it was.
            remove
            {
                EventHandler oldEventHandler;
                EventHandler eventHandlerWas;
                oldEventHandler = m_MessageReceived;
                do
                {
                    eventHandlerWas = oldEventHandler;
                    EventHandler newEventHandler = (EventHandler)Delegate.Remove(eventHandlerWas, value);

                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref m_MessageReceived, newEventHandler, eventHandlerWas);
                }
                while (!ReferenceEquals(oldEventHandler, eventHandlerWas));
            }
        }

        /// <summary>
        /// Called by the client for each incoming packet; the packet itself is ignored and only a
        /// bare MessageReceived is raised.
        /// </summary>
        public override void HandleMsg(IPacketMsg packetMsg)
        {
            RaiseMessageReceived();
        }

        private void RaiseMessageReceived()
        {
            // Skips raising while there are no subscribers or while Connect has suspended the
            // handler.
            if (m_MessageReceived != null && m_SuspendHandler == false)
                m_MessageReceived(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disconnects reuse the same event, so subscribers get one kind of signal for both new
        /// packets and a lost connection.
        /// </summary>
        private void handleDiconnected(object i_Sender, EventArgs i_EventArgs)
        {
            RaiseMessageReceived();
        }

        #endregion //Events
    }

    public class SteamClientEx : SteamClient
    {
        /// <summary>
        /// Always passes TCP to the base; this class offers no way to choose another protocol.
        /// </summary>
        public SteamClientEx() : base(System.Net.Sockets.ProtocolType.Tcp)
        {
            
        }

        #region Events

        public event EventHandler ClientDisconnected;

        /// <summary>
        /// Lets the base handle the disconnect first, then raises ClientDisconnected for
        /// SteamHelper.
        /// </summary>
        protected override void OnClientDisconnected()
        {
            base.OnClientDisconnected();

            if (ClientDisconnected != null)
                ClientDisconnected(this, EventArgs.Empty);
        }

        #endregion //Events
    }
}

namespace IxneVia.Client.BL.TeamSpeakAdapters
{
    /// <summary>
    /// Creation and release of the TeamSpeak helper object that TS3ClientAPI drives.
    /// </summary>
    public partial class TS3ClientAPI
    {
        /// <summary>
        /// Creates the helper object and wires its callbacks to this instance.
        /// </summary>
        private void InitTSTSComObject()
        {
            m_TSComObject = new LorriFen.TSWapper();
            m_TSComObject.OnTSConnectionLost += OnTSConnectionLost;
            m_TSComObject.OnTalkStatusChangeEvent += OnTSTalkStatusChangeEvent;
            m_TSComObject.OnTextMessageEvent += OnTSTextMessageEvent;
            m_TSComObject.OnClientPokeEvent += OnTSClientPokeEvent;
            m_TSComObject.OnServerDisconnected += OnTSServerDisconnected;
            m_TSComObject.OnServerConnected += OnTSServerConnected;
            m_TSComObject.OnConnectedToClient += OnTSConnectedToClient;
            m_TSComObject.OnClientUpdated += OnTSClientUpdated;
            m_TSComObject.OnClientMoveEvent += OnTSClientMoveEvent;
            m_TSComObject.OnChannelClientList += OnTSChannelClientList;
            m_TSComObject.OnRequestServerInfo += OnTSRequestServerInfo;
        }

        /// <summary>
        /// Unwires and drops the helper object; the next use of TSComObject creates a new one.
        /// </summary>
        private void ClearTSComObject()
        {
            var comObject = m_TSComObject;
            if (comObject == null)
            {
                return;
            }

            m_TSComObject = null;
            comObject.OnTSConnectionLost -= OnTSConnectionLost;
            comObject.OnTalkStatusChangeEvent -= OnTSTalkStatusChangeEvent;
            comObject.OnTextMessageEvent -= OnTSTextMessageEvent;
            comObject.OnClientPokeEvent -= OnTSClientPokeEvent;
            comObject.OnServerDisconnected -= OnTSServerDisconnected;
            comObject.OnServerConnected -= OnTSServerConnected;
            comObject.OnConnectedToClient -= OnTSConnectedToClient;
            comObject.OnClientUpdated -= OnTSClientUpdated;
            comObject.OnClientMoveEvent -= OnTSClientMoveEvent;
            comObject.OnChannelClientList -= OnTSChannelClientList;
            comObject.OnRequestServerInfo -= OnTSRequestServerInfo;
            if (System.Runtime.InteropServices.Marshal.IsComObject(comObject))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
            }
        }
    }
}

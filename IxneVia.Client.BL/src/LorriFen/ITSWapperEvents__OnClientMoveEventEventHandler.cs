namespace LorriFen
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;
    
    
    /// <summary>
    ///TypeLibrary:LorriFen._ITSWapperEvents_OnClientMoveEventEventHandler
    ///</summary>
    [TypeIdentifier("f3219881-ce98-4c8c-a472-280bd9a7d247", "LorriFen._ITSWapperEvents_OnClientMoveEventEventHandler")]
    public delegate void _ITSWapperEvents_OnClientMoveEventEventHandler([In] ulong serverId, ulong ClientId, ulong oldChannelId, ulong newChannelId, [MarshalAs(UnmanagedType.BStr)] string ClientName, [MarshalAs(UnmanagedType.BStr)] string message);
}

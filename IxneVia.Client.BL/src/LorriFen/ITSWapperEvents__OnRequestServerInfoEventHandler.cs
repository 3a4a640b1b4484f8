namespace LorriFen
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;
    
    
    /// <summary>
    ///TypeLibrary:LorriFen._ITSWapperEvents_OnRequestServerInfoEventHandler
    ///</summary>
    [TypeIdentifier("f3219881-ce98-4c8c-a472-280bd9a7d247", "LorriFen._ITSWapperEvents_OnRequestServerInfoEventHandler")]
    public delegate void _ITSWapperEvents_OnRequestServerInfoEventHandler([In] [MarshalAs(UnmanagedType.Interface)] TSServerInfo serverInfo);
}

namespace LorriFen
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;
    
    
    /// <summary>
    ///TypeLibrary:LorriFen._ITSWapperEvents_OnTextMessageEventEventHandler
    ///</summary>
    [TypeIdentifier("f3219881-ce98-4c8c-a472-280bd9a7d247", "LorriFen._ITSWapperEvents_OnTextMessageEventEventHandler")]
    public delegate void _ITSWapperEvents_OnTextMessageEventEventHandler([In] ulong serverId, [In] short targetMode, [In] ulong toId, [In] ulong fromId, [In] [MarshalAs(UnmanagedType.BStr)] string fromName, [MarshalAs(UnmanagedType.BStr)] string message);
}

namespace LorriFen
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;
    
    
    /// <summary>
    ///TypeLibrary:LorriFen._ITSWapperEvents_OnConnectedToClientEventHandler
    ///</summary>
    [TypeIdentifier("f3219881-ce98-4c8c-a472-280bd9a7d247", "LorriFen._ITSWapperEvents_OnConnectedToClientEventHandler")]
    public delegate void _ITSWapperEvents_OnConnectedToClientEventHandler([In] bool success, [In] ulong error, [In] [MarshalAs(UnmanagedType.BStr)] string errorMsg);
}

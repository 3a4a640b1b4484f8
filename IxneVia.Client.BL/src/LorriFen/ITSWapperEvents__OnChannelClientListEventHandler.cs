namespace LorriFen
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;
    
    
    /// <summary>
    ///TypeLibrary:LorriFen._ITSWapperEvents_OnChannelClientListEventHandler
    ///</summary>
    [TypeIdentifier("f3219881-ce98-4c8c-a472-280bd9a7d247", "LorriFen._ITSWapperEvents_OnChannelClientListEventHandler")]
    public delegate void _ITSWapperEvents_OnChannelClientListEventHandler([In] [MarshalAs(UnmanagedType.Interface)] ClientListResult clientList);
}

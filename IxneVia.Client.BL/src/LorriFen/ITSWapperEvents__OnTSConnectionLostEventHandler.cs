namespace LorriFen
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;
    
    
    /// <summary>
    ///TypeLibrary:LorriFen._ITSWapperEvents_OnTSConnectionLostEventHandler
    ///</summary>
    [TypeIdentifier("f3219881-ce98-4c8c-a472-280bd9a7d247", "LorriFen._ITSWapperEvents_OnTSConnectionLostEventHandler")]
    public delegate void _ITSWapperEvents_OnTSConnectionLostEventHandler();
}

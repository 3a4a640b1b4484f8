namespace Ixnevia.ODK.Common.ODKv2API
{
    /// <summary>Told to apps when the user moves the folder that captures are saved in.</summary>
    public class CaptureFolderChangedArgs
    {
    }
}

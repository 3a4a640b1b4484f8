namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The possible origins for a Screenshot capture
    /// </summary>
    public enum eScreenshotCaptureOrigin
    {
        /// <summary>
        /// The Screenshot capture was requested by the Ixnevia application
        /// </summary>
        Ixnevia = 0,

        /// <summary>
        /// The Screenshot capture was requested by an extension
        /// </summary>
        ODK = 1,

        /// <summary>
        /// The Screenshot capture was requested by a remote-control command
        /// </summary>
        RemoteCommand = 2
    }
}

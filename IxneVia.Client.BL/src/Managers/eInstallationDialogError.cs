namespace IxneVia.Client.BL.Managers
{
    /// <summary>The code an install from a local package hands its callback (as an int).</summary>
    public enum eInstallationDialogError
    {
        NONE = 0,
        FAILED_CREATING_NEW_EXTENSION
    }
}

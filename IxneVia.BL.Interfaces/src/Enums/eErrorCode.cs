namespace IxneVia.BL.Interfaces.Enums
{
    public enum eErrorCode
    {
        /// <summary>
        /// Zero means success, and every failure code is 100 or above.
        /// </summary>
        Successful = 0,
        AlreadyInstalled = 100,
        NoConnectivity = 101,
        MissingExtensionId = 102,
        InvalidInstallState = 103,
        InstallationError = 104,
        AlreadyRemoving = 105,
        AppNotInstalled = 106,
        MinimumItemsReached = 107,
        AppNotFound = 108, // In case of unpublished app
        // The names the dock's store service answers with.
        AppDoesntExist = AppNotInstalled,
        AboutToBeRemoved = AlreadyRemoving,
        MinimumLimitReached = MinimumItemsReached,
        NoAppWithUID = AppNotFound
    }
}

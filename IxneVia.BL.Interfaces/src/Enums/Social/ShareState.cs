namespace IxneVia.BL.Interfaces.Enums.Social
{
    /// <summary>
    /// Started, Uploading and Finished keep 0 to 2; the finer states the share handlers report
    /// follow them.
    /// </summary>
    public enum ShareState
    {
        Started,
        Uploading,
        Finished,
        Initiated,
        PreparingShare,
        trimStarted,
        UploadingAsset,
        Uploaded,
        Processing,
        Finalizing,
        Completed,
        Success
    }
}

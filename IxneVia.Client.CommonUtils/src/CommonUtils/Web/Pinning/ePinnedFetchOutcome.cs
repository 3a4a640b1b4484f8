namespace IxneVia.Client.CommonUtils.Web.Pinning
{
    /// <summary>
    /// How one pinned fetch ended. Values run 0..N-1 (PinnedDeliveryStats indexes by them).
    /// </summary>
    public enum ePinnedFetchOutcome
    {
        Success,
        HttpError,
        TooLarge,
        CertificateRejected,
        Cancelled,
        ConnectionTimedOut,
        ConnectionFailed
    }
}

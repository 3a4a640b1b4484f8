namespace FFmpeg.Base
{
    /// <summary>
    /// The wrapped counterpart of the native media type, mapped by AVMediaTypeAdapter.
    /// </summary>
    public enum AVMediaType
    {
        Unknown,
        Video,
        Audio,
        Data,
        Subtitle,
        Attachment,
        NB,
    }
}

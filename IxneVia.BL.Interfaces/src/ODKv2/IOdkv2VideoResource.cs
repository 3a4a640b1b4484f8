/*
 * Video resource details, all read-only except StreamId, which callers may set.
 */
namespace IxneVia.BL.Interfaces.ODKv2
{
    public interface IOdkv2VideoResource
    {
        string Prefix { get; }
        string Id { get; }
        string Url { get; }
        int StreamId { get; set; }
        string TargetFileName { get; }
    }
}

/*
 * Video is 0; Picture is an alias of Screenshot, value 1.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eMediaPlayerMediaType
    {
        Video = 0,
        Screenshot = 1,
        Picture = Screenshot
    }
}

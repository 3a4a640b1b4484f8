/*
 * Video is 0 and Image is 1; Screenshot is an alias of Image.
 */
namespace IxneVia.BL.Interfaces.Enums.Social
{
    public enum ShareMediaType
    {
        Video,
        Image,
        Screenshot = Image
    }
}

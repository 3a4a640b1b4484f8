/*
 * Signature of a callback that receives the media element once it is published.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.BL.Interfaces.ObjectModel
{
    public delegate void MediaElementPublishedCallBack(IMediaElement i_MediaElement);
}

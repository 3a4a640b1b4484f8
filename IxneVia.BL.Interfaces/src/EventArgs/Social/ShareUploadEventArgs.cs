/*
 * Event data naming the account service and media type of a share. Both are fixed by the
 * constructor and have no public setter, so handlers cannot alter them.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums.Social;

namespace IxneVia.BL.Interfaces.EventArgs.Social
{
    public class ShareUploadEventArgs : System.EventArgs
    {
        public ShareUploadEventArgs(IAccountService service, ShareMediaType mediaType)
        {
            Service   = service;
            MediaType = mediaType;
        }

        public IAccountService Service { get; private set; }

        public ShareMediaType MediaType { get; private set; }
    }
}

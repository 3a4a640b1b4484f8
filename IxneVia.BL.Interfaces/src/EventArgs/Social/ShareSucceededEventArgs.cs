/*
 * Share-upload event data that adds an untyped success-action context, set by the constructor and
 * without a public setter, so handlers only read it.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums.Social;

namespace IxneVia.BL.Interfaces.EventArgs.Social
{
    public class ShareSucceededEventArgs : ShareUploadEventArgs
    {
        public ShareSucceededEventArgs(IAccountService service, ShareMediaType mediaType, object shareActionContext) : base(service, mediaType)
        {
            ShareActionContext = shareActionContext;
        }

        public object ShareActionContext { get; private set; }
    }
}

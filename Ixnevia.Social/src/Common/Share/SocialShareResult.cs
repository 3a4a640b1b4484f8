/*
 * Context passed to ServiceBase.ShareSuccessAction after a share. The common parameters hold the
 * game id sent to analytics and the Uri opened on success; the generic subclass also carries the
 * typed share parameters.
 */
using System;
using IxneVia.BL.Interfaces.EventArgs.Social;

namespace Ixnevia.Social.Common.Share
{
    public class SocialShareSuccessContextBase
    {
        public class CommonParams
        {
            public int? GameClassId { get; set; }
            public Uri Uri { get; set; }
        }

        public SocialShareSuccessContextBase(CommonParams commonParams)
        {
            Params = commonParams;
        }
        public CommonParams Params { get; private set; }
    }
    
    public class SocialShareSuccessContext<T> : SocialShareSuccessContextBase where T: CommonShareParams
    {
        public SocialShareSuccessContext(CommonParams commonParams, T shareParams) : base(commonParams)
        {
            ShareParams = shareParams;
        }

        public T ShareParams { get; private set; }
    }
}

/*
 * Ties a Twitter model to an IAccountService by passing the service to the ASBaseModel
 * constructor. It adds no state or behavior of its own, so all of its logic comes from the base
 * class.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.ODK;
using IxneVia.Client.BL.LastCapturedMediaAdapter;
using IxneVia.Client.BL.TwitterAdapters.Api;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Kernel32;
using IxneVia.Client.BL;

using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL.AccountServices;
using IxneVia.Client.BL.ProfileServices;

namespace IxneVia.Client.BL.TwitterAdapters
{
    public class TwitterModel : ASBaseModel
    {
        public TwitterModel(IAccountService service)
            : base(service)
        {
            
        }
    }
}

/*
 * Plain data holder for an account: a user name, a timing token and an optional server time.
 */
using System;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    public class IxneviaAccount
    {
        public string UserName { get; set; }
        public TimingToken PlayingSince { get; set; }
        public DateTime? ServerTimeAtStartPlaying { get;set;}

    }
}

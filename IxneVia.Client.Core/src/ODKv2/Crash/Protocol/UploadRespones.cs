/*
 * Protocol type holding a cooldown in seconds, read through DataBase.
 */
namespace IxneVia.Client.Core.ODKv2.Crash.Protocol
{
    class UploadRespones : DataBase<UploadRespones>
    {
        public int CooldownInSec;
    }
}

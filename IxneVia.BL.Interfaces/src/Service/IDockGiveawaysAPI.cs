/*
 * Giveaway requests by uid; executeAction takes JSON data and its callbackId defaults to 0.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockGiveawaysAPI
    {
        void getGiveawayInfo(string uid, long callbackId);
        void claimGiveawayKey(string uid, long callbackId);
        void executeAction(string actionTypeName, string actionDataJson, long callbackId = 0);
    }
}

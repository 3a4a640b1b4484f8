/*
 * Records an event with a value and extra text; the game and stats flag are optional.
 */
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

namespace IxneVia.BL.Interfaces
{
    public interface IIxneviaTrackingService
    {
        void TrackEvent(eIxneviaTracking i_FeatureType, double i_Value, string i_Extra, GameInfo i_Game = null, bool i_InsertStats = false);
    }
}

using IxneVia.Client.BL.Managers.Core;
using IxneVia.Client.BL.Managers.Games.Interfaces;

namespace IxneVia.Client.BL.Managers.Campaigns.Logic
{
    /// <summary>
    /// The campaign's apps manager, which the campaign manager creates with the games' events and
    /// the core services; nothing asks it for anything yet, so it keeps neither.
    /// </summary>
    internal class CampaignExtensionsManager
    {
        public CampaignExtensionsManager(IGamesManagerEmitter gamesManagerEmitter, ICoreServicesProvider serviceProvider)
        {
        }
    }
}

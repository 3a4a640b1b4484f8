using IxneVia.Client.BL.Managers.Core;
using IxneVia.Client.BL.Managers.Games.Interfaces;

namespace IxneVia.Client.BL.Managers.Campaigns.Logic
{
    /// <summary>
    /// Holds what a campaign's apps rest on: the games' events and the core services (the apps
    /// service). The campaign manager creates it; nothing asks it for more yet.
    /// </summary>
    internal class CampaignExtensionsManager
    {
        private readonly IGamesManagerEmitter _gamesManagerEmitter;
        private readonly ICoreServicesProvider _serviceProvider;

        public CampaignExtensionsManager(IGamesManagerEmitter gamesManagerEmitter, ICoreServicesProvider serviceProvider)
        {
            _gamesManagerEmitter = gamesManagerEmitter;
            _serviceProvider = serviceProvider;
        }
    }
}

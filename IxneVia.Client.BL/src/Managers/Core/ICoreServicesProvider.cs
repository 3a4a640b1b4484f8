/*
 * Exposes the extensions, social notification, settings and window occlusion services, with an
 * event that announces when they are ready to use.
 */
using IxneVia.BL.Interfaces.Services;
using System;
using Ixnevia.Extensions;
using Ixnevia.Notifications;

namespace IxneVia.Client.BL.Managers.Core
{
    public interface ICoreServicesProvider
    {
        event Action OnServicesReady;

        IExtensionsService ExtensionsService { get; }

        ISocialNotificationPoster SocialNotificationPoster { get; }

        ISettingsService SettingsService { get; }

        IWindowOcclusionTrackerService WindowOcclusionService { get; }
    }
}

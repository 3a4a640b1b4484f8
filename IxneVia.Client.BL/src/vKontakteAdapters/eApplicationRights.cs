using System;

namespace IxneVia.Client.BL.vKontakteAdapters
{
    /// <summary>
    /// The VKontakte application permissions, as the bit mask the VK API uses for them.
    /// </summary>
    [Flags]
    public enum eApplicationRights
    {
        Notifications = 1,
        Friends = 2,
        Photoes = 4,
        Videos = 16,
        Proposals = 32,
        UserStatuses = 1024,
        UserGroups = 262144
    }
}

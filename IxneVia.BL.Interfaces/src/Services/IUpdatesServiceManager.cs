/*
 * Raises UserInfoUpdated with a string payload when user information updates.
 */
using System;

namespace IxneVia.BL.Interfaces.Services
{
    public interface IUpdatesServiceManager
    {
        event Action<String> UserInfoUpdated;
    }
}

/*
 * Event payload stating whether the user is a developer; the value is fixed at construction.
 */
using System;

namespace IxneVia.Client.BL.Managers.Login
{
    public class DeveloperUserModeEventArgs : EventArgs
    {
        public DeveloperUserModeEventArgs(bool isDeveloper)
        {
            IsDeveloper = isDeveloper;
        }

        public bool IsDeveloper { get; private set; }
    }
}

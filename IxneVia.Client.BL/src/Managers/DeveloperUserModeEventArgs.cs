/*
 * Event arguments carrying one Boolean, IsDeveloper, which is fixed in the constructor because its
 * setter is private.
 */
using System;

namespace IxneVia.Client.BL.Managers
{
    public class DeveloperUserModeEventArgs : EventArgs
    {
        public DeveloperUserModeEventArgs(Boolean isDeveloper)
        {
            IsDeveloper = isDeveloper;
        }

        public Boolean IsDeveloper { get; private set; }
    }
}

/*
 * Event data carrying one flag that says whether developer user mode is on or off.
 */
using System;

namespace Ixnevia.Login {

public class DeveloperUserModeEventArgs : EventArgs
{
    public DeveloperUserModeEventArgs(bool isDeveloper)
    {
        IsDeveloper = isDeveloper;
    }

    public bool IsDeveloper { get; private set; }
}

}

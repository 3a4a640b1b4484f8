/*
 * Adds a list of all involved callables to the single Callable inherited from CallEventArgs.
 */
using IxneVia.BL.Interfaces.ObjectModel;
using System;
using System.Collections.Generic;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class GroupCallEventArgs : CallEventArgs
    {
        public List<ICallable> Callables { get; set; }
    }
}

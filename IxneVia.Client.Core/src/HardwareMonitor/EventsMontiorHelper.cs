using System;
using System.Collections.Generic;

namespace IxneVia.Client.Core.HardwareMonitor

{
    public static class EventsMontiorHelper
    {
        /// <summary>
        /// Duplicate entries collapse in the set, so "death" is tracked once.
        /// </summary>
        private static HashSet<string> _trackEvents = new HashSet<string>() {"kill", "assist", "death", "knockout", "headshot", "death" };

        /// <summary>
        /// Ability to override those events. Should recieve the names of the events that we wish to track.
        /// </summary>
        public static void OverrideTrackEvents(string[] events)
        {
            // Replaces the whole set rather than adding to it; a null array throws here.
            _trackEvents = new HashSet<string>(events);
        }

        public static bool ShouldRecordEvent(string eventName)
        {
            return _trackEvents.Contains(eventName);
        }
    }
}

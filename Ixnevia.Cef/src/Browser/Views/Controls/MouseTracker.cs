/*
 * Keeps a list of named rectangles and turns mouse events into callbacks for each region. Callers
 * register regions by ID, and OnMouseEvent scales the cursor by the window DPI scale and walks
 * every region in turn. For each region it updates an InRegion flag to derive MouseEnter and
 * MouseLeave from MouseMove, and it forwards other wanted event types when the cursor is inside.
 * All list access and the callbacks run under _listLock, so registrations from other threads wait
 * until a dispatch finishes.
 */
using System;
using System.Collections.Generic;
using IxneVia.Client.CommonUtils.Interfaces;
using System.Windows;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Cef.Browser.Views.Controls
{
    internal class MouseTracker
    {
        /// <summary>
        /// Both registration paths look up the ID before adding, so each ID appears at most once.
        /// </summary>
        private List<RegionTracker> _regionTrackers = new List<RegionTracker>();

        private readonly object _listLock = new object();
        
        public MouseTracker()
        {
        }
        
        /// <summary>
        /// Returns false only for an empty rect. With overrideExisting, a region with the same ID
        /// is replaced and its InRegion state resets to false. Without it, an existing ID is left
        /// as it is and true is still returned. Types default to MouseEnter and MouseLeave.
        /// </summary>
        public bool RequestMouseRegionEvents(Rect rect, string id, MouseEventEventArgs.MouseEventType? types = null, bool overrideExisting = true)
        {
            if(rect.IsEmpty){ return false; }

            lock (_listLock)
            {
                if (overrideExisting)
                {
                    // When no region has this ID, Find returns null and Remove(null) returns
                    // false, so nothing is removed.
                    _regionTrackers.Remove(_regionTrackers.Find(region => { return region.ID == id; }));
                }
                else if (_regionTrackers.Find(region => { return region.ID == id; }) != null)
                {
                    return true;
                }

                _regionTrackers.Add(new RegionTracker
                    {
                        InRegion = false,
                        Rect = rect,
                        ID = id,

                        InterestedTypes = types ?? MouseEventEventArgs.MouseEventType.MouseEnter |
                                          MouseEventEventArgs.MouseEventType.MouseLeave
                    });
            }
            return true;
        }
        
        /// <summary>
        /// Matches by ID alone and never looks at rect. Returns false when the list is empty or no
        /// region has the ID.
        /// </summary>
        public bool RemoveRequestMouseRegionEvents(Rect rect, string id)
        {
            lock (_listLock)
            {
                return _regionTrackers == null || _regionTrackers.Count == 0
                    ? false
                    : _regionTrackers.Remove(_regionTrackers.Find(region => { return region.ID == id; }));
            }
        }
        
        public void OnMouseEvent(MouseEventEventArgs.MouseEventType eventType, int cursorX, int cursorY, double windowDpiScale, Action<MouseTracker.RegionTracker, MouseEventEventArgs.MouseEventType> mouseRegion)
        {
            if(eventType == MouseEventEventArgs.MouseEventType.None){ return; }

            lock (_listLock)
            {
                if (mouseRegion == null || _regionTrackers?.Count == 0)
                {
                    return;
                }

                // Guards the division below; a zero scale is treated as unscaled coordinates.
                if (windowDpiScale == 0)
                {
                    windowDpiScale = 1;
                }

                // Converts device pixels to the units the region rects use, e.g. cursor (300, 150)
                // at scale 1.5 becomes (200, 100).
                cursorX = (int)(cursorX / windowDpiScale);
                cursorY = (int)(cursorY / windowDpiScale);

                _regionTrackers.ForEach(region =>
                {
                    // A MouseLeave event ends the hover state of every wanted region that was
                    // marked inside, without hit-testing, and never forwards that event a second
                    // time.
                    if (eventType == MouseEventEventArgs.MouseEventType.MouseLeave && region.InterestedTypes.HasFlag(eventType))
                    {
                        if (region.InRegion)
                        {
                            region.InRegion = false;
                            mouseRegion(region, MouseEventEventArgs.MouseEventType.MouseLeave);
                        }

                        return;
                    }

                    // MouseMove flips InRegion on each boundary crossing even when the region does
                    // not want enter or leave events, so the state stays correct if those types
                    // matter later.
                    if (eventType == MouseEventEventArgs.MouseEventType.MouseMove)
                    {
                        if (region.Rect.Contains(cursorX, cursorY))
                        {
                            if (!region.InRegion)
                            {
                                region.InRegion = true;
                                if (region.InterestedTypes.HasFlag(MouseEventEventArgs.MouseEventType.MouseEnter))
                                {
                                    mouseRegion(region, MouseEventEventArgs.MouseEventType.MouseEnter);
                                }
                            }
                        }
                        else
                        {
                            if (region.InRegion)
                            {
                                region.InRegion = false;
                                if (region.InterestedTypes.HasFlag(MouseEventEventArgs.MouseEventType.MouseLeave))
                                {
                                    mouseRegion(region, MouseEventEventArgs.MouseEventType.MouseLeave);
                                }
                            }
                        }
                    }

                    // After the enter and leave handling, a MouseMove or any other wanted type is
                    // also forwarded as itself when the cursor is inside the rect.
                    if (!region.InterestedTypes.HasFlag(eventType)){ return; }

                    if(region.Rect.Contains(cursorX, cursorY)){
                        mouseRegion(region, eventType);
                    }
                });

            }
        }

        /// <summary>
        /// InRegion records whether the last MouseMove left the cursor inside Rect; a MouseLeave
        /// event clears it only for regions that want MouseLeave.
        /// </summary>
        internal class RegionTracker
        {
            public MouseEventEventArgs.MouseEventType InterestedTypes { get; set; }
            public string ID { get; set; }
            public Rect Rect { get; set; }
            public bool InRegion { get; set; }
        }
    }
}

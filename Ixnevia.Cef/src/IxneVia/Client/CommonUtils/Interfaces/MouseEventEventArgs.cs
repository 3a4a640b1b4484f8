using System;
using System.Windows;

namespace IxneVia.Client.CommonUtils.Interfaces
{
    /// <summary>A mouse event over a browser view, in view coordinates.</summary>
    public class MouseEventEventArgs : EventArgs
    {
        [Flags]
        public enum MouseEventType
        {
            None = 0,
            MouseDown = 1 << 0,
            MouseUp = 1 << 1,
            MouseMove = 1 << 2,
            MouseWheel = 1 << 3,
            MouseEnter = 1 << 4,
            MouseLeave = 1 << 5,
        }

        public MouseEventEventArgs(MouseEventType eventType, Point cursor, int delta = 0)
        {
            EventType = eventType;
            Cursor = cursor;
            Delta = delta;
        }

        public MouseEventType EventType { get; }

        public Point Cursor { get; }

        /// <summary>The wheel delta of a wheel event; 0 otherwise.</summary>
        public int Delta { get; }
    }

    /// <summary>The mouse entered or left a region that a page asked to watch.</summary>
    public class MouseRegionEventEventArgs : EventArgs
    {
        public MouseRegionEventEventArgs(Point cursor, MouseEventEventArgs.MouseEventType eventType, Rect region, string id)
        {
            Cursor = cursor;
            EventType = eventType;
            Region = region;
            ID = id;
        }

        public Point Cursor { get; }

        public MouseEventEventArgs.MouseEventType EventType { get; }

        public Rect Region { get; }

        public string ID { get; }
    }
}

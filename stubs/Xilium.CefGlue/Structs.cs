// Stand-in for the Chromium renderer binding (Xilium.CefGlue): plain value types that the callers use.
using System;

namespace Xilium.CefGlue
{
    public struct CefRectangle
    {
        public CefRectangle(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct CefSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct CefPoint
    {
        public CefPoint(int x, int y) { }
    }

    public struct CefRange
    {
    }

    public struct CefColor
    {
        public CefColor(byte alpha, byte red, byte green, byte blue) { }
    }

    public struct CefMouseEvent
    {
        public CefMouseEvent(int x, int y, CefEventFlags modifiers) { X = x; Y = y; Modifiers = modifiers; }
        public int X { get; set; }
        public int Y { get; set; }
        public CefEventFlags Modifiers { get; set; }
    }

    public sealed class CefKeyEvent
    {
        public CefKeyEventType EventType { get; set; }
        public CefEventFlags Modifiers { get; set; }
        public int WindowsKeyCode { get; set; }
        public int NativeKeyCode { get; set; }
        public bool IsSystemKey { get; set; }
    }

    public sealed class CefCursorInfo
    {
    }

    public sealed class CefDraggableRegion
    {
        public CefDraggableRegion(CefRectangle bounds, bool draggable) { Bounds = bounds; Draggable = draggable; }
        public CefRectangle Bounds { get; }
        public bool Draggable { get; }
    }

    public sealed class CefScreenInfo
    {
        public float DeviceScaleFactor { get; set; } = 1.0f;
        public int Depth { get; set; } = 24;
        public CefRectangle Rectangle { get; set; }
        public CefRectangle AvailableRectangle { get; set; }
    }

    public sealed class CefAcceleratedPaintInfo
    {
        public IntPtr SharedTextureHandle { get; set; }
    }
}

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
        public CefSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct CefPoint
    {
        public CefPoint(int x, int y) { X = x; Y = y; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    public struct CefRange
    {
        public CefRange(int from, int to) { From = from; To = to; }
        public int From { get; set; }
        public int To { get; set; }
    }

    public struct CefColor
    {
        private readonly uint _value;
        public CefColor(uint argb) { _value = argb; }
        public CefColor(byte alpha, byte red, byte green, byte blue)
        {
            _value = ((uint)alpha << 24) | ((uint)red << 16) | ((uint)green << 8) | blue;
        }
        public byte A => (byte)(_value >> 24);
        public byte R => (byte)(_value >> 16);
        public byte G => (byte)(_value >> 8);
        public byte B => (byte)_value;
        public uint ToArgb() => _value;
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
        public char Character { get; set; }
        public char UnmodifiedCharacter { get; set; }
        public bool FocusOnEditableField { get; set; }
    }

    public sealed class CefCursorInfo
    {
        public CefPoint Hotspot { get; set; }
        public float ImageScaleFactor { get; set; }
        public IntPtr Buffer { get; set; }
        public CefSize Size { get; set; }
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
        public int DepthPerComponent { get; set; } = 8;
        public bool IsMonochrome { get; set; }
        public CefRectangle Rectangle { get; set; }
        public CefRectangle AvailableRectangle { get; set; }
    }

    public sealed class CefAcceleratedPaintInfo
    {
        public IntPtr SharedTextureHandle { get; set; }
    }
}

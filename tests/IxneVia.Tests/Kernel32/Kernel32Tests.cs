using System;
using System.Runtime.InteropServices;
using IxneVia.Kernel32;
using Xunit;

namespace IxneVia.Tests.Kernel32
{
    // Window text with a timeout and the user32 wrappers, on the paths that need no window.
    public class Kernel32Tests
    {
        [Fact]
        public void NoWindowGivesEmptyTextAndNoMessage()
        {
            Assert.Equal(string.Empty, WindowTextHelper.GetWindowTextWithTimeout(IntPtr.Zero, 10));
            Assert.False(User32.AllowMessageForWindow(IntPtr.Zero, 74));
            Assert.False(User32.SendWindowsStringMessage(IntPtr.Zero, IntPtr.Zero, "hello"));
        }

        [Fact]
        public void CopyDataPayloadCountsTheTerminatorAndIsFreedOnce()
        {
            COPYDATASTRUCT data = User32.CopyData.CreateForString(7, "abc");
            Assert.Equal(new IntPtr(7), data.dwData);
            Assert.Equal(4, data.cbData);
            Assert.Equal(0x0014000Au, User32.MakeLParam(10, 20));

            var copy = new User32.CopyData { lpData = Marshal.StringToCoTaskMemAnsi("abc"), cbData = 3 };
            Assert.Equal("abc", copy.AsAnsiString);
            copy.Dispose();
            Assert.Equal(IntPtr.Zero, copy.lpData);
            copy.Dispose();
        }
    }
}

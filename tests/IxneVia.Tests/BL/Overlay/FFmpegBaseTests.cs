using System;
using System.Runtime.InteropServices;
using FFmpeg.Base;
using Xunit;
using Native = FFmpeg.AutoGen;

namespace IxneVia.Tests.BL.Overlay
{
    public class FFmpegBaseTests
    {
        [Fact]
        public unsafe void Fill_PointsTheFramePlanesIntoTheBuffer()
        {
            var framePtr = Marshal.AllocHGlobal(sizeof(Native.AVFrame));
            var size = AVPicture.GetSize(Native.AVPixelFormat.PIX_FMT_RGB24, 4, 2);
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                var frame = new AVFrame((Native.AVFrame*)framePtr);
                Assert.Equal(4 * 2 * 3, size);
                Assert.True(AVPicture.Fill(frame, new SByteBuffer((byte*)buffer), Native.AVPixelFormat.PIX_FMT_RGB24, 4, 2));
                Assert.Equal(buffer, frame.Data0.ToIntPtr());
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                Marshal.FreeHGlobal(framePtr);
            }
        }

        [Fact]
        public void OpenInput_ReturnsNullWhenTheNativeOpenFails()
        {
            Assert.Null(AVFormat.OpenInput("missing.mp4"));
        }

        [Fact]
        public void FreeAuto_StopsAtNullAndRefusesUnknownObjects()
        {
            FFmpegController.FreeAuto(null, "not freed");
            Assert.Throws<Exception>(() => FFmpegController.FreeAuto("unknown"));
        }

        [Fact]
        public void MediaTypeAdapter_MapsKnownTypesAndRefusesOthers()
        {
            Assert.Equal(AVMediaType.Video, AVMediaTypeAdapter.ToWrapped(Native.AVMediaType.AVMEDIA_TYPE_VIDEO));
            Assert.Throws<Exception>(() => AVMediaTypeAdapter.ToWrapped((Native.AVMediaType)42));
        }
    }
}

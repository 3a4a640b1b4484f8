using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Handlers;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // Custom-scheme responses, driven the way the renderer drives a resource handler.
    [Collection("CefRuntime")]
    public class ResourceHandlerTests
    {
        private class StreamHandler : CefResourceHandlerBase
        {
            public StreamHandler(string url, byte[] body, string method = "GET")
            {
                m_Url = url;
                m_Method = method;
                m_ResponseStream = body == null ? null : new MemoryStream(body);
                m_MimeType = CefUtils.GetUrlMimeType(url);
            }

            public void Abort() => _abortRequest = true;
            public void RedirectTo(string url) => _redirectUrl = url;
            public void SetLength(long length) => _responseLength = length;

            public CefResponse Headers(out long length, out string redirect)
            {
                var response = CefResponse.Create();
                GetResponseHeaders(response, out length, out redirect);
                return response;
            }

            public bool ReadInto(IntPtr buffer, int size, out int read) => Read(buffer, size, out read, new CefResourceReadCallback());

            public string ReadAll()
            {
                var result = new MemoryStream();
                IntPtr buffer = Marshal.AllocHGlobal(4);
                try
                {
                    while (Read(buffer, 4, out int read, new CefResourceReadCallback()))
                    {
                        var chunk = new byte[read];
                        Marshal.Copy(buffer, chunk, 0, Math.Min(read, 4));
                        result.Write(chunk, 0, Math.Min(read, 4));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
                return Encoding.ASCII.GetString(result.ToArray());
            }
        }

        private static CefRequest Request(string url, string range = null)
        {
            var request = CefRequest.Create();
            request.Url = url;
            if (range != null)
                request.SetHeaderByName("Range", range, true);
            return request;
        }

        [Fact]
        public void ServesTheStreamWithItsTypeLengthAndBody()
        {
            var handler = new StreamHandler("ixnevia-extension://app/index.css", Encoding.ASCII.GetBytes("body{color:red}"));

            var response = handler.Headers(out long length, out string redirect);

            Assert.Equal(200, response.Status);
            Assert.Equal("text/css", response.MimeType);
            Assert.Equal(15, length);
            Assert.Null(redirect);
            var headers = response.GetHeaderMap();
            Assert.Equal("*", headers["Access-Control-Allow-Origin"]);
            Assert.Equal("no-cache, no-store, must-revalidate", headers["Cache-Control"]);
            Assert.Equal("body{color:red}", handler.ReadAll());
        }

        [Fact]
        public void ARangeRequestGetsPartialContentFromTheRangeStart()
        {
            var handler = new StreamHandler("ixnevia-extension://app/clip.mp4", Encoding.ASCII.GetBytes("0123456789"));
            handler.HandleStreamHeader(Request("ixnevia-extension://app/clip.mp4", "bytes=4-"));

            var response = handler.Headers(out long length, out _);

            Assert.Equal(206, response.Status);
            Assert.Equal("bytes 4-9/10", response.GetHeaderMap()["Content-Range"]);
            Assert.Equal(6, length);
            Assert.Null(response.GetHeaderMap()["Cache-Control"]);
            Assert.Equal("456789", handler.ReadAll());

            handler = new StreamHandler("ixnevia-extension://app/clip.mp4", Encoding.ASCII.GetBytes("0123456789"));
            handler.HandleStreamHeader(Request("ixnevia-extension://app/clip.mp4", "bytes=2-5"));

            response = handler.Headers(out length, out _);

            Assert.Equal("bytes 2-5/10", response.GetHeaderMap()["Content-Range"]);
            Assert.Equal(4, length);
            Assert.Equal("4", response.GetHeaderMap()["Content-Length"]);
        }

        [Fact]
        public void AReadIntoASmallerOutputThanTheLastLosesNoBytes()
        {
            var handler = new StreamHandler("ixnevia-extension://app/data.json", Encoding.ASCII.GetBytes("0123456789abcdef"));
            handler.Headers(out _, out _);

            var body = new StringBuilder();
            IntPtr buffer = Marshal.AllocHGlobal(8);
            try
            {
                int size = 8;
                while (handler.ReadInto(buffer, size, out int read))
                {
                    var chunk = new byte[read];
                    Marshal.Copy(buffer, chunk, 0, read);
                    body.Append(Encoding.ASCII.GetString(chunk));
                    size = 4;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            Assert.Equal("0123456789abcdef", body.ToString());
        }

        [Fact]
        public void MissingBodyIsNotFoundExceptForHead()
        {
            var get = new StreamHandler("ixnevia-extension://app/missing.js", null);
            Assert.Equal(404, get.Headers(out _, out _).Status);

            var head = new StreamHandler("ixnevia-extension://app/big.mp4", null, CefResourceHandlerBase.kMethodHEAD);
            head.SetLength(2048);
            var response = head.Headers(out long length, out _);
            Assert.Equal(200, response.Status);
            Assert.Equal(2048, length);
            Assert.Equal("2048", response.GetHeaderMap()["Content-Length"]);
        }

        [Fact]
        public void AbortWinsOverRedirectAndRedirectSetsNoHeaders()
        {
            var aborted = new StreamHandler("ixnevia-extension://app/a.html", new byte[1]);
            aborted.Abort();
            aborted.RedirectTo("ixnevia-extension://app/b.html");
            var response = aborted.Headers(out _, out string redirect);
            Assert.Equal(CefErrorCode.Aborted, response.Error);
            Assert.Null(redirect);

            var redirected = new StreamHandler("ixnevia-extension://app/a.html", new byte[1]);
            redirected.RedirectTo("ixnevia-extension://app/b.html");
            response = redirected.Headers(out _, out redirect);
            Assert.Equal("ixnevia-extension://app/b.html", redirect);
            Assert.Equal(0, response.Status);
            Assert.Equal(0, response.GetHeaderMap().Count);
        }

        [Fact]
        public void BlockedResourceAnswersAnEmptyNotFound()
        {
            var blocked = new BlockedProbe();
            Assert.True(blocked.OpenRequest(Request("https://ads.example/x.js")));
            var response = CefResponse.Create();
            blocked.Headers(response, out long length);
            Assert.Equal(404, response.Status);
            Assert.Equal(0, length);
            Assert.False(blocked.ReadSome());
        }

        private class BlockedProbe : BlockedResourceResourceHanlder
        {
            public bool OpenRequest(CefRequest request) => Open(request, out bool handle, new CefCallback()) && handle;
            public void Headers(CefResponse response, out long length) => GetResponseHeaders(response, out length, out _);
            public bool ReadSome() => Read(IntPtr.Zero, 16, out _, new CefResourceReadCallback());
        }

        [Fact]
        public void MimeTypeComesFromTheExtensionOrTheResourceTypeWhenTheUrlIsBad()
        {
            Assert.Equal("text/html", CefUtils.GetUrlMimeType("ixnevia-extension://app/page"));
            Assert.Equal("image/png", CefUtils.GetUrlMimeType("ixnevia-extension://app/icons/a.png?v=2"));
            Assert.Equal("text/javascript", CefUtils.GetUrlMimeType("not a url", CefResourceType.Script));
            Assert.Equal("text/html", CefUtils.GetUrlMimeType("not a url"));
        }
    }
}

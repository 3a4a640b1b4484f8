using System.Runtime.InteropServices;
using System.Text;
using IxneVia.Client.BL.TeamSpeakAdapters;
using Xunit;

namespace IxneVia.Tests.BL.Chat
{
    public class TeamSpeakNativeTextTests
    {
        [Fact]
        public void NativeText_IsReadUpToItsTerminatorForUtf8Decoding()
        {
            var bytes = Encoding.UTF8.GetBytes("Zoë\0rest");
            var native = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, native, bytes.Length);

                var read = ControllDllWrapper.MarshalPtrToByteArray(native);

                Assert.Equal("Zoë", Encoding.UTF8.GetString(read.ToArray()));
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }
    }
}

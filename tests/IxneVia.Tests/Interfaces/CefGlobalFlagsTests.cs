using IxneVia.BL.Interfaces.CEF;
using Microsoft.Win32;
using Xunit;

namespace IxneVia.Tests.Interfaces
{
    // Browser-engine flags kept under HKCU Software\Ixnevia\CEF.
    public class CefGlobalFlagsTests
    {
        [Fact]
        public void FlagsReadTheStoredValuesWithTheirDefaults()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Ixnevia\CEF\"))
            {
                bool before = CefGlobalFlags.DisableGPUAcceleration;
                try
                {
                    CefGlobalFlags.DisableGPUAcceleration = true;
                    Assert.True(CefGlobalFlags.DisableGPUAcceleration);
                    Assert.Equal(1, (int)key.GetValue("DisableGPUAcceleration"));

                    key.DeleteValue("EnableCefLogger", false);
                    Assert.Equal(99, CefGlobalFlags.EnableCefLogger);
                    key.SetValue("EnableCefLogger", 2, RegistryValueKind.DWord);
                    Assert.Equal(2, CefGlobalFlags.EnableCefLogger);

                    key.SetValue("cef-additional-flags", "--a --b");
                    Assert.Equal("--a --b", CefGlobalFlags.AdditionalFlags);
                    key.SetValue("run-gpu-osr-render-test", "1");
                    Assert.False(CefGlobalFlags.RunGPUOSRRenderTest);
                }
                finally
                {
                    CefGlobalFlags.DisableGPUAcceleration = before;
                    key.DeleteValue("EnableCefLogger", false);
                    key.DeleteValue("cef-additional-flags", false);
                    key.DeleteValue("run-gpu-osr-render-test", false);
                }
            }
        }
    }
}

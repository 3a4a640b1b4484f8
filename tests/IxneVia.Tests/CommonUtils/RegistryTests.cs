using IxneVia.Client.CommonUtils.Utils;
using Microsoft.Win32;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class RegistryTests
    {
        private const string k_Layers = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";

        private static object Flags(string i_Program, string i_SetTo)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(k_Layers))
            {
                key.SetValue(i_Program, i_SetTo);
            }
            RegistryHelper.RemoveRunAsAdminProcess(i_Program);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(k_Layers))
            {
                return key.GetValue(i_Program);
            }
        }

        [Fact]
        public void TheRunAsAdminFlagIsDroppedAndTheOtherFlagsKept()
        {
            string program = @"C:\ixnevia-test\" + System.Guid.NewGuid().ToString("N") + ".exe";
            Assert.Equal("~ WIN7RTM", Flags(program, "~ RUNASADMIN WIN7RTM"));
            Assert.Null(Flags(program, "~ RUNASADMIN"));
        }
    }
}

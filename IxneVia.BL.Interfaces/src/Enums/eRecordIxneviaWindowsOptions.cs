/*
 * Three window-inclusion choices numbered 0 to 2; NoWindows is the default zero.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eRecordIxneviaWindowsOptions
    {
        NoWindows = 0,
        AllWindows = 1,
        AllWindowsExceptRecorder = 2
    }
}

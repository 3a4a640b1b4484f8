/*
 * Declares Windows loader flag values, resource type identifiers and a sequential window
 * size-limit structure for passing to native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace IxneVia.Kernel32
{
    [Flags]
    public enum LoadLibraryExFlags
    {
        DONT_RESOLVE_DLL_REFERENCES = 0x01,
        LOAD_LIBRARY_AS_DATAFILE = 0x02,
        LOAD_WITH_ALTERED_SEARCH_PATH = 0x08
    }

    public enum ResourceTypes
    {
        RT_ICON = 3,
        RT_GROUP_ICON = 14
    } 

    /// <summary>
    /// Field order must stay as declared, since sequential layout maps each POINT to its native
    /// offset in this structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        public Kernel32Wrapper.POINT ptReserved;
        public Kernel32Wrapper.POINT ptMaxSize;
        public Kernel32Wrapper.POINT ptMaxPosition;
        public Kernel32Wrapper.POINT ptMinTrackSize;
        public Kernel32Wrapper.POINT ptMaxTrackSize;
 
    }


}

/*
 * Declares bindings to a native game-events consumer library. Cdecl delegate types describe the
 * callbacks that native code invokes with a game id and per-item data. Two plain structs can hold
 * a received event or info-database update. Exported functions register the callbacks, start or
 * stop a consumer for a game, and request database info.
 */
using System;
using System.Runtime.InteropServices;

namespace IxneVia.Client.BL.GameEventsSDK
{
    public class OwGameEventsWrapper
    {
        /// <summary>
        /// A delegate turned into an IntPtr with Marshal.GetFunctionPointerForDelegate must stay
        /// referenced for as long as native code may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DefaultFunctionCallback(uint game_id);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void NewEventsSingleCallback(uint game_id, uint size, uint index, string name, IntPtr utf8_value, uint value_length);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void InfoDbUpdatesSingleCallback(uint game_id, uint size, uint index, string category, string key,
          IntPtr utf8_value, uint value_length);

        public struct OwGameEvent
        {
            public string Name;
            public string Data;
        }

        public struct OwInfoDbUpdate
        {
            public string Category;
            public string Key;
            public string Utf8Value;
            public uint ValueLength;
        }

        /// <summary>
        /// Takes raw function pointers rather than delegates.
        /// </summary>
        [DllImport("OWGameEventsConsumer.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool InitializeCallbacks(IntPtr onConnectedCb, IntPtr onDisonnectedCb, IntPtr onUnexpectedShutdownCB, IntPtr onNewEventsCb, IntPtr onInfoDBUpdatesCB);

        [DllImport("OWGameEventsConsumer.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool InitializeConsumer(uint game_id, uint game_pid);

        [DllImport("OWGameEventsConsumer.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool UnInitializeConsumer(uint game_id, uint game_pid = 0);

        [DllImport("OWGameEventsConsumer.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetDBinfo(uint game_id, IntPtr infoItemCB);
    }
}

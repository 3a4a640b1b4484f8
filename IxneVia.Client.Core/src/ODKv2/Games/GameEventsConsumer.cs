using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using IxneVia.Client.BL.GameEventsSDK;

namespace IxneVia.Client.Core.ODKv2.Games
{
    /// <summary>
    /// One game's (or channel's) subscription to the native game events library. The library's
    /// callbacks are registered once for all consumers and raised as static events; a batch that
    /// the library hands over item by item is raised as one array once its last item arrived.
    /// </summary>
    public class GameEventsConsumer : IDisposable
    {
        public static event Action<int> OnConnected;
        public static event Action<int> OnDisconnected;
        public static event Action<int> OnUnexpectedShutdown;
        public static event Action<int, OwGameEventsWrapper.OwGameEvent[]> OnNewEvents;
        public static event Action<int, OwGameEventsWrapper.OwInfoDbUpdate[]> OnInfoDbUpdates;

        private static readonly object s_Sync = new object();
        private static bool s_CallbacksInitialized;
        // The delegates stay referenced here for as long as the library may call them.
        private static OwGameEventsWrapper.DefaultFunctionCallback s_Connected, s_Disconnected, s_Shutdown;
        private static OwGameEventsWrapper.NewEventsSingleCallback s_NewEvents;
        private static OwGameEventsWrapper.InfoDbUpdatesSingleCallback s_InfoUpdates;
        private static readonly Dictionary<uint, List<OwGameEventsWrapper.OwGameEvent>> s_PendingEvents = new Dictionary<uint, List<OwGameEventsWrapper.OwGameEvent>>();
        private static readonly Dictionary<uint, List<OwGameEventsWrapper.OwInfoDbUpdate>> s_PendingUpdates = new Dictionary<uint, List<OwGameEventsWrapper.OwInfoDbUpdate>>();

        private int m_ProcessId;
        private bool m_Initialized;

        public int GameId { get; private set; }

        public bool Init(uint i_GameId, int i_ProcessId)
        {
            GameId = (int)i_GameId;
            m_ProcessId = i_ProcessId;
            InitializeCallbacks();
            m_Initialized = OwGameEventsWrapper.InitializeConsumer(i_GameId, (uint)i_ProcessId);
            return m_Initialized;
        }

        /// <summary>Reads the game's whole info database at once.</summary>
        public bool GetInfo(out OwGameEventsWrapper.OwInfoDbUpdate[] o_Updates)
        {
            var items = new List<OwGameEventsWrapper.OwInfoDbUpdate>();
            OwGameEventsWrapper.InfoDbUpdatesSingleCallback cb = (id, size, index, category, key, value, length) =>
                items.Add(ToUpdate(category, key, value, length));
            bool rc = OwGameEventsWrapper.GetDBinfo((uint)GameId, Marshal.GetFunctionPointerForDelegate(cb));
            GC.KeepAlive(cb);
            o_Updates = items.ToArray();
            return rc;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>After the library shut down unexpectedly there is nothing to uninitialize.</summary>
        public void Dispose(bool i_UnInitialize)
        {
            if (m_Initialized && i_UnInitialize)
                OwGameEventsWrapper.UnInitializeConsumer((uint)GameId, (uint)m_ProcessId);
            m_Initialized = false;
        }

        private static void InitializeCallbacks()
        {
            lock (s_Sync)
            {
                if (s_CallbacksInitialized)
                    return;
                s_Connected = id => OnConnected?.Invoke((int)id);
                s_Disconnected = id => OnDisconnected?.Invoke((int)id);
                s_Shutdown = id => OnUnexpectedShutdown?.Invoke((int)id);
                s_NewEvents = (id, size, index, name, value, length) =>
                {
                    var batch = Collect(s_PendingEvents, id, size, index, new OwGameEventsWrapper.OwGameEvent { Name = name, Data = ReadUtf8(value, length) });
                    if (batch != null)
                        OnNewEvents?.Invoke((int)id, batch);
                };
                s_InfoUpdates = (id, size, index, category, key, value, length) =>
                {
                    var batch = Collect(s_PendingUpdates, id, size, index, ToUpdate(category, key, value, length));
                    if (batch != null)
                        OnInfoDbUpdates?.Invoke((int)id, batch);
                };
                s_CallbacksInitialized = OwGameEventsWrapper.InitializeCallbacks(
                    Marshal.GetFunctionPointerForDelegate(s_Connected),
                    Marshal.GetFunctionPointerForDelegate(s_Disconnected),
                    Marshal.GetFunctionPointerForDelegate(s_Shutdown),
                    Marshal.GetFunctionPointerForDelegate(s_NewEvents),
                    Marshal.GetFunctionPointerForDelegate(s_InfoUpdates));
            }
        }

        /// <summary>Adds one item of a batch; returns the whole batch once its last item is in.</summary>
        private static T[] Collect<T>(Dictionary<uint, List<T>> i_Pending, uint i_Id, uint i_Size, uint i_Index, T i_Item)
        {
            lock (i_Pending)
            {
                if (i_Index == 0 || !i_Pending.TryGetValue(i_Id, out var list))
                    i_Pending[i_Id] = list = new List<T>();
                list.Add(i_Item);
                if (i_Index + 1 < i_Size)
                    return null;
                i_Pending.Remove(i_Id);
                return list.ToArray();
            }
        }

        private static OwGameEventsWrapper.OwInfoDbUpdate ToUpdate(string i_Category, string i_Key, IntPtr i_Value, uint i_Length)
        {
            return new OwGameEventsWrapper.OwInfoDbUpdate { Category = i_Category, Key = i_Key, Utf8Value = ReadUtf8(i_Value, i_Length), ValueLength = i_Length };
        }

        private static string ReadUtf8(IntPtr i_Value, uint i_Length)
        {
            if (i_Value == IntPtr.Zero || i_Length == 0)
                return string.Empty;
            var bytes = new byte[i_Length];
            Marshal.Copy(i_Value, bytes, 0, (int)i_Length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}

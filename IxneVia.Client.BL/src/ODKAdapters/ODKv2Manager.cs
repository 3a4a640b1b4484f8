using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Locates local storage for extensions.
    /// </summary>
    public class ODKv2Manager
    {
        private readonly static ILogger s_Logger = LogHelper.GetLogger();

        private const string k_LocalExtensionsPath = "Extensions";

        private readonly Dictionary<string, object> m_ExtensionStorage = new Dictionary<string, object>();
        private readonly List<Action> m_WhenStorageReady = new List<Action>();
        private bool m_StorageReady;

        public ODKv2Manager()
        {
        }

        /// <summary>
        /// Takes the extensions' storage that the server sends at login (extension uid to its data).
        /// From then on the storage is ready, and the actions that waited for it run.
        /// </summary>
        public void SetExtensionStorage(Dictionary<string, object> i_ExtensionData)
        {
            List<Action> waiting;
            lock (m_ExtensionStorage)
            {
                if (i_ExtensionData != null)
                {
                    foreach (var pair in i_ExtensionData)
                    {
                        m_ExtensionStorage[pair.Key] = pair.Value;
                    }
                }
                m_StorageReady = true;
                waiting = new List<Action>(m_WhenStorageReady);
                m_WhenStorageReady.Clear();
            }
            waiting.ForEach(action => action());
        }

        /// <summary>The app's stored data; null when it has none.</summary>
        public object GetExtensionStorage(string i_UID)
        {
            lock (m_ExtensionStorage)
            {
                m_ExtensionStorage.TryGetValue(i_UID, out object data);
                return data;
            }
        }

        /// <summary>
        /// Keeps the app's data and, when asked, stores it on the service as well; the callback
        /// gets whether it was stored, and once the service took it the achievements hear of it.
        /// </summary>
        public void SetExtensionStorage(string i_UID, object i_Data, bool i_SaveToServer, Action<bool> i_Callback)
        {
            lock (m_ExtensionStorage)
            {
                m_ExtensionStorage[i_UID] = i_Data;
            }
            if (!i_SaveToServer)
            {
                i_Callback?.Invoke(true);
                return;
            }
            LoginSession.Instance.IxneviaService.SetExtensionStorageAsync(i_UID, i_Data, stored =>
            {
                if (stored)
                {
                    LoginSession.Instance.AchievementsManager?.ExtensionDataStoredOnServer(i_UID);
                }
                i_Callback?.Invoke(stored);
            });
        }

        /// <summary>Runs the action now if the storage is ready, else once it arrives.</summary>
        public void PerformWhenStorageReady(Action i_Action)
        {
            lock (m_ExtensionStorage)
            {
                if (!m_StorageReady)
                {
                    m_WhenStorageReady.Add(i_Action);
                    return;
                }
            }
            i_Action();
        }

        /// <summary>
        /// The extensions folder sits directly under the application data folder.
        /// </summary>
        public static string GetLocalExtensionPath()
        {
            return System.IO.Path.Combine(SettingsManager.IxneviaAppDataFolder, k_LocalExtensionsPath);
        }
    }
}

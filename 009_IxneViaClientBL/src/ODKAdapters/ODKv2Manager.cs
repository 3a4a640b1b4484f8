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

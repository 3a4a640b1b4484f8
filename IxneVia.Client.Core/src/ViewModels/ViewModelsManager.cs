using System;
using System.Collections.Generic;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Holds the view models of the windows so that a window opened again gets the view model it
    /// had: one per single-instance window, and one per window id for the windows opened under
    /// several ids. Each view model is created on first use. The view models are in the
    /// ViewModelsManager.*.cs parts.
    /// </summary>
    public partial class ViewModelsManager
    {
        private readonly object m_Sync = new object();
        private readonly Dictionary<string, object> m_ViewModels = new Dictionary<string, object>();

        /// <summary>
        /// The view model kept under the key, created with i_Create on first use.
        /// </summary>
        private T getOrCreate<T>(string i_Key, Func<T> i_Create) where T : class
        {
            lock (m_Sync)
            {
                object viewModel;
                if (!m_ViewModels.TryGetValue(i_Key, out viewModel))
                {
                    viewModel = i_Create();
                    m_ViewModels[i_Key] = viewModel;
                }

                return (T)viewModel;
            }
        }
    }
}

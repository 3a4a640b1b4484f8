/*
 * Base for skin managers. It exposes the current skin and a PlaceholderSkin reference, plus two
 * events that are raised only through the protected virtual On methods that subclasses call.
 */
using System.Windows;

namespace IxneVia.Client.BL.Skins.Framework
{
    public abstract class SkinManager
    {
        public delegate void CurrentSkinChangedDelegate(bool i_WasSkinDirectlySetByUser);
        public event CurrentSkinChangedDelegate CurrentSkinChanged;

        protected virtual void OnCurrentSkinChanged(bool i_WasSkinDirectlySetByUser)
        {
            CurrentSkinChanged?.Invoke(i_WasSkinDirectlySetByUser);
        }

        public event System.Action<bool> IsRefreshingChanged;
        protected virtual void OnIsRefreshingChanged(bool i_IsRefreshing)
        {
            IsRefreshingChanged?.Invoke(i_IsRefreshing);
        }

        public Skin CurrentSkin { get; protected set; }
        public Skin PlaceholderSkin;
        /// <summary>
        /// Reference comparison: true only when a current skin is set and it is not the same
        /// instance as PlaceholderSkin.
        /// </summary>
        public bool IsSkinned { get { return CurrentSkin != null && CurrentSkin != PlaceholderSkin; } }

        protected SkinManager() { }
    }
}

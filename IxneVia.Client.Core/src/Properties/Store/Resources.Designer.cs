namespace IxneVia.Client.Core.Properties.Store {
    /// <summary>
    ///   The store's resources (Store/Resources.resx): the images that the store-resources host
    ///   answers with when an app has none of its own.
    /// </summary>
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("IxneVia.Client.Core.Properties.Store.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static byte[] DefaultSkinIcon {
            get { return (byte[])ResourceManager.GetObject("DefaultSkinIcon", null); }
        }

        public static byte[] DefaultDockPreview {
            get { return (byte[])ResourceManager.GetObject("DefaultDockPreview", null); }
        }

        public static byte[] DefaultWindowsPreview {
            get { return (byte[])ResourceManager.GetObject("DefaultWindowsPreview", null); }
        }

        public static byte[] DefaultGamesPreview {
            get { return (byte[])ResourceManager.GetObject("DefaultGamesPreview", null); }
        }

        public static byte[] DefaultSoundsPreview {
            get { return (byte[])ResourceManager.GetObject("DefaultSoundsPreview", null); }
        }

        public static byte[] DefaultCursorsPreview {
            get { return (byte[])ResourceManager.GetObject("DefaultCursorsPreview", null); }
        }

        public static byte[] DefaultFpsPreview {
            get { return (byte[])ResourceManager.GetObject("DefaultFpsPreview", null); }
        }
    }
}

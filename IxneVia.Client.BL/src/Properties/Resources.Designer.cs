namespace IxneVia.Client.BL.Properties {
    using System.Drawing;
    using System.IO;


    /// <summary>
    /// The resources of Resources.resx: the default avatars of the chat networks (one plain image),
    /// the games list written out when none was downloaded, and the push-to-talk welcome message.
    /// </summary>
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("IxneVia.Client.BL.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>An image resource; stored as its file's bytes.</summary>
        private static Bitmap GetBitmap(string name) {
            return new Bitmap(new MemoryStream((byte[])ResourceManager.GetObject(name, resourceCulture)));
        }

        public static Bitmap FacebookDefaultAvatar {
            get {
                return GetBitmap("FacebookDefaultAvatar");
            }
        }

        public static Bitmap gTalkDefaultAvatar {
            get {
                return GetBitmap("gTalkDefaultAvatar");
            }
        }

        public static Bitmap Iwolf_default_avatar {
            get {
                return GetBitmap("Iwolf_default_avatar");
            }
        }

        public static Bitmap RaptrDefaultAvatar {
            get {
                return GetBitmap("RaptrDefaultAvatar");
            }
        }

        public static Bitmap SteamDefaultAvatar {
            get {
                return GetBitmap("SteamDefaultAvatar");
            }
        }

        public static Bitmap XfireDefaultAvatar {
            get {
                return GetBitmap("XfireDefaultAvatar");
            }
        }

        public static Bitmap YahooDefaultAvatar {
            get {
                return GetBitmap("YahooDefaultAvatar");
            }
        }

        public static string GamesList {
            get {
                return ResourceManager.GetString("GamesList", resourceCulture);
            }
        }

        public static string PTTWelcomeMessage {
            get {
                return ResourceManager.GetString("PTTWelcomeMessage", resourceCulture);
            }
        }
    }
}

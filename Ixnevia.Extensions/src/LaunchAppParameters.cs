/*
 * Describes how an app launch was requested: LaunchAppParameters pairs an OriginCaller with a
 * free-form parameter object. OriginCaller wraps a string tag, and each static property builds a
 * new instance on every read, so two reads are never the same reference. The == and != operators
 * therefore compare the wrapped strings. The string comes back out through ToString or the
 * implicit conversion to string.
 */
namespace Ixnevia.Extensions {
  public class LaunchAppParameters {
    /// <summary>
    /// Has the same tag as OriginCaller.Dock, so kOriginCallerDock == OriginCaller.Dock is true
    /// even though the two are distinct objects.
    /// </summary>
    public static OriginCaller kOriginCallerDock => new OriginCaller("dock");

    public OriginCaller Origin { get; set; }
    public object Parameter { get; set; }

    public class OriginCaller {
      public OriginCaller(string value) {
        Value = value;
      }

      /// <summary>
      /// Private by default accessibility, so the tag can only be read through ToString, the string
      /// conversion or the operators.
      /// </summary>
      string Value { get; set; }

      public static OriginCaller Unknown => new OriginCaller("unknown");

      public static OriginCaller Dock => new OriginCaller("dock");

      public static OriginCaller LaunchEvent => new OriginCaller("gamelaunchevent");

      public static OriginCaller Hotkey => new OriginCaller("hotkey");

      public static OriginCaller Store => new OriginCaller("storeapi");

      public static OriginCaller ODK => new OriginCaller("odk");

      public static OriginCaller CommandLine => new OriginCaller("commandline");

      public static OriginCaller Tray => new OriginCaller("tray");

      public static OriginCaller Wakeup => new OriginCaller("wakeup");

      public static OriginCaller UrlProtocolScheme => new OriginCaller("urlscheme");

      public static OriginCaller Startup => new OriginCaller("startup");

      public static OriginCaller AfterInstall => new OriginCaller("after-install");

      public static OriginCaller IxneviaStartup => new OriginCaller("ixneviastartlaunchevent");

      public static OriginCaller Relaunch => new OriginCaller("relaunch");

      public static OriginCaller CampaignEvent => new OriginCaller("campaign-event");

      public static OriginCaller Remote => new OriginCaller("remote");

      public static OriginCaller OnlyOneApp => new OriginCaller("only_one_app");

      public static class RemoteConfig {
        public static OriginCaller Update => new OriginCaller("update");
      }

      public static class GEP {
        public static OriginCaller GameEvents => new OriginCaller("GameEvents");

        public static OriginCaller GameEventsProviderInitialization => new OriginCaller("GameEventsProviderInitialization");
      }

      public static class Settings {
        public static OriginCaller Permissions => new OriginCaller("permissions");

        public static OriginCaller DockButtonContextMenu => new OriginCaller("dock-btn-menu");

        public static OriginCaller CaptureApp => new OriginCaller("capture-app");
        
        public static OriginCaller StoreOpenProfileEditor => new OriginCaller("store-open-profile-editor");
      }

      public override string ToString() {
        return Value;
      }

      public static implicit operator string(OriginCaller origin) {
        // A null OriginCaller converts to a null string rather than throwing.
        return origin?.Value;
      }

      /// <summary>
      /// Compares by tag with null propagation: two null references are equal, and a null reference
      /// also equals an instance whose tag is null. Equals and GetHashCode are not overridden, so
      /// those still compare references.
      /// </summary>
      public static bool operator ==(OriginCaller first, OriginCaller second) {
        return first?.Value == second?.Value;
      }
      public static bool operator !=(OriginCaller first, OriginCaller second) {
        return first?.Value != second?.Value;
      }
    }
  }
}

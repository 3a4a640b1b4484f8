/*
 * Extends the generated user settings class with a public parameterless constructor and two empty
 * handlers for setting-changing and settings-saving events.
 */
namespace IxneVia.Client.Core.Properties {
    
    internal sealed partial class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}

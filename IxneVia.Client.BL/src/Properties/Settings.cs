/*
 * Holds SettingsPageEventArgs, which carries the name of the settings page to go to, and a sealed
 * Settings class whose constructor and its two handlers for setting changes and saving have empty
 * bodies.
 */
namespace IxneVia.Client.BL.Properties {
    using System;
    
    
    using System.Configuration;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.BL.Interfaces;
    using IxneVia.BL.Interfaces.EventArgs;
    
    
    public class SettingsPageEventArgs : EventArgs
    {
        ///Specifics which settings page we need to go to
        public string SettingsPageName { get; set; }
    }

    public sealed class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
        }
    }
}

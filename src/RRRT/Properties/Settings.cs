/*
 * Adds an empty public constructor and two empty handlers with the setting-changing and
 * settings-saving event signatures to Settings.
 */
namespace RRRT.Properties {
    
    internal sealed partial class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}

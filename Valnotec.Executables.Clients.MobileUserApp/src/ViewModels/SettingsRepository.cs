using System.Runtime.CompilerServices;
using Plugin.Settings;

namespace Valnotec.Executables.Clients.MobileUserApp.ViewModels {
    /// <summary>
    /// Keeps the settings in the platform's settings store; a key never set reads as "".
    /// </summary>
    public class SettingsRepository : ISettingsRepository {
        public string Get([CallerMemberName] string name = "") {
            return CrossSettings.Current.GetValueOrDefault(name, "");
        }

        public void Set(string value, [CallerMemberName] string name = "") {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
    }
}

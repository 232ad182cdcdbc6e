/*
 * Settings contract whose name argument defaults, through CallerMemberName, to the calling
 * member's name.
 */
using System.Runtime.CompilerServices;

namespace Valnotec.Executables.Clients.MobileUserApp.ViewModels {
    public interface ISettingsRepository {
        string Get([CallerMemberName] string name = "");

        void Set(string value, [CallerMemberName] string name = "");
    }
}

/*
 * Contract for turning a resource name into a localized string.
 */
namespace Valnotec.Executables.Clients.MobileUserApp.Resx {
    public interface ILocalizer {
        string Translate(string resourceName);
    }
}

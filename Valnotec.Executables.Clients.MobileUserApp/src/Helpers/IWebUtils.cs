/*
 * Interface whose implementers clear a web cache and report an integer result through GetResult.
 */
using Xamarin.Forms;
using Valnotec.Executables.Clients.MobileUserApp.Resx;
using Valnotec.Executables.Clients.MobileUserApp.ViewModels;

namespace Valnotec.Executables.Clients.MobileUserApp.Helpers {
    public interface IWebUtils {
        void ClearWebCache();

        int GetResult();
    }
}

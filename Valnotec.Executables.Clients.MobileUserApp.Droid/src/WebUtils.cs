using Valnotec.Executables.Clients.MobileUserApp.Droid;
using Valnotec.Executables.Clients.MobileUserApp.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(WebUtils))]
namespace Valnotec.Executables.Clients.MobileUserApp.Droid
{
    /// <summary>
    /// The platform's web helpers that the shared app finds through DependencyService.
    /// </summary>
    public class WebUtils : IWebUtils
    {
        public void ClearWebCache()
        {
            AuthWebViewRenderer.NativeView?.ClearCache(true);
        }

        public int GetResult()
        {
            return AuthWebViewClient.Result;
        }
    }
}

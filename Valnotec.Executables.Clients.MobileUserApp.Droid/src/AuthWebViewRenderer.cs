using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Webkit;
using Android.App;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valnotec.Executables.Clients.MobileUserApp.Views.MainPage;
using Valnotec.Executables.Clients.MobileUserApp.Droid;

[assembly: ExportRenderer(typeof(AuthWebView), typeof(AuthWebViewRenderer))]
namespace Valnotec.Executables.Clients.MobileUserApp.Droid
{
    /// <summary>
    /// Binds AuthWebView elements to a native WebView whose client answers HTTP auth with the
    /// element's stored credentials.
    /// </summary>
    public class AuthWebViewRenderer : WebViewRenderer
    {
        public static Android.Webkit.WebView NativeView { get; set; } = null;
        private AuthWebViewClient authWebClient;

        public AuthWebViewRenderer(Context context) : base(context)
        {
            // Each new renderer replaces the shared static NativeView, so it refers to the most
            // recently constructed one.
            NativeView = CreateNativeControl();
            NativeView.Settings.SavePassword = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

#if DEBUG
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif

            // The client is built once per renderer, from the first element seen, and reused on
            // later element changes.
            if (null == authWebClient)
            {
                var element = e.NewElement as AuthWebView;

                // Loading starts by assigning the element's Url as its Source.
                element.Source = element.Url;
                authWebClient = new AuthWebViewClient(element.Username, element.Password, element);
                authWebClient.BackColor = element.BackgroundColor.ToAndroid();
            }
            Control.SetWebViewClient(authWebClient);
        }
    }
}

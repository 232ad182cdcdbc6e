using System;
using Xamarin.Forms;

namespace Valnotec.Executables.Clients.MobileUserApp.Views.MainPage
{
    /// <summary>
    /// A WebView that signs in to Url with Username and Password; the platform's renderer and client
    /// report its failures and its loading state here.
    /// </summary>
    public class AuthWebView : WebView
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public event EventHandler AuthFailed;
        public event EventHandler ConnectFailed;
        public event EventHandler BadCertificate;
        public event EventHandler Loading;
        public event EventHandler Loaded;

        public void OnAuthFailed() => AuthFailed?.Invoke(this, EventArgs.Empty);

        public void OnConnectFailed() => ConnectFailed?.Invoke(this, EventArgs.Empty);

        public void OnBadCertificate() => BadCertificate?.Invoke(this, EventArgs.Empty);

        public void IsLoading() => Loading?.Invoke(this, EventArgs.Empty);

        public void IsLoaded() => Loaded?.Invoke(this, EventArgs.Empty);
    }
}

/*
 * Drives the WebView's callbacks for an AuthWebView. It answers HTTP auth challenges from the
 * portal's host with the stored credentials. It records the first load failure in the static
 * Result and reports it back to the element. It hands mailto, tel, sip and sms links to other
 * apps. authCount and seemsNTLM are shared between the auth, error and link callbacks, and the
 * WebView decides the order in which those callbacks run.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Webkit;

using Valnotec.Executables.Clients.MobileUserApp.Views.MainPage;

namespace Valnotec.Executables.Clients.MobileUserApp.Droid
{
	public class AuthWebViewClient : WebViewClient
	{
        /// <summary>
        /// Static, so every instance shares one value. 0 means no failure has been recorded yet,
        /// and the first failure code set here is kept until a new client is constructed.
        /// </summary>
        public static int Result { get; set; }
        public Color BackColor { get; set; }
        /// <summary>
        /// Counts auth attempts since the last resource load. OnLoadResource resets it, and two
        /// attempts without a reset make the next challenge fail.
        /// </summary>
        private int authCount;
        private string Username { get; }
        private string Password { get; }

        private AuthWebView element;

        /// <summary>
        /// Set once a challenge is answered or a 401 arrives, and never cleared. It picks the
        /// target that sip: links are rewritten to.
        /// </summary>
        private bool seemsNTLM;

        public AuthWebViewClient(string username, string password, AuthWebView element)
	    {
			Username = username;
			Password = password;
            this.element = element;
            Result = 0;
        }

        /// <summary>
        /// Compares the host case-insensitively with the host of the element's Url. Returns false
        /// when either is missing or the Url is not absolute, so challenges from any other host are
        /// cancelled.
        /// </summary>
        private bool IsPortalHost(string host)
        {
            var portalUrl = element?.Url?.ToString();
            if (string.IsNullOrEmpty(portalUrl) || string.IsNullOrEmpty(host))
            {
                return false;
            }
            if (!System.Uri.TryCreate(portalUrl, System.UriKind.Absolute, out var portal))
            {
                return false;
            }
            return string.Equals(portal.Host, host, StringComparison.OrdinalIgnoreCase);
        }

        public override void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            if (!IsPortalHost(host))
            {
                System.Console.WriteLine("OnReceivedHttpAuthRequest: Cancel (host)");
                handler.Cancel();
                return;
            }
            // Example: a challenge proceeds (count 1), a second proceeds (count 2) with no
            // resource loaded in between, then a third challenge is cancelled and reports 401.
            if (2 <= authCount)
            {
                System.Console.WriteLine("OnReceivedHttpAuthRequest: Cancel");
                handler.Cancel();

                Result = (int)System.Net.HttpStatusCode.Unauthorized;
                element.OnAuthFailed();
                return;
			}
            System.Console.WriteLine("OnReceivedHttpAuthRequest: Proceed");
            authCount++;
            seemsNTLM = true;
			handler.Proceed(Username, Password);
		}

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            System.Console.WriteLine($"OnReceivedHttpError Connect failed {errorResponse.StatusCode}");
            // 404 responses are only logged and never set Result.
            if (((int)System.Net.HttpStatusCode.NotFound) == errorResponse.StatusCode)
            {
                System.Console.WriteLine($"OnReceivedHttpError Connect failed");
                return;
            }
            // A 401 counts as an auth attempt but is not reported as a connect failure.
            if (((int)System.Net.HttpStatusCode.Unauthorized) == errorResponse.StatusCode)
            {
                authCount++;
                seemsNTLM = true;
                return;
            }
            // Only the first failure is reported, so later errors neither overwrite Result nor
            // call OnConnectFailed again.
            if (0 == Result)
            {
                Result = errorResponse.StatusCode;
                element.OnConnectFailed();
            }
        }
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            System.Console.WriteLine($"OnReceivedError Connect failed");
            if (0 == Result)
            {
                // These errors carry no HTTP status, so they are recorded as 404.
                Result = (int)System.Net.HttpStatusCode.NotFound;
                element.OnConnectFailed();
            }
        }
        public override void OnReceivedSslError(WebView webView, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            element.OnBadCertificate();
        }

        public override void OnLoadResource(WebView view, string url)
        {
            // reset count.
            authCount = 0;

        }
        public override void OnPageFinished(WebView view, string url)
        {
            this.element.IsLoaded();
        }

        bool MyOverrideUrlLoading(WebView view, string url)
        {
            System.Console.WriteLine("MyOverrideUrlLoading Url=" + url);
            // Returning true stops the WebView from loading the URL and hands it to another app
            // instead. Returning false lets the WebView load it.
            if (url.StartsWith("mailto:"))
            {
                // Email
                url = url.Replace("mailto:", "");
                var email = new Intent(Intent.ActionSend);
                email.SetType("application/octet-stream");
                email.PutExtra(Intent.ExtraEmail, new string[] { url.Split('?')[0] });
                view.Context.StartActivity(email);
                return true;
            }
            if (url.StartsWith("tel:"))
            {
                // Phone
                var phone = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
                view.Context.StartActivity(phone);
                return true;
            }
            if (url.StartsWith("sip:"))
            {
                // SIP
                if (!seemsNTLM)
                {
                     url = url.Replace("sip:", "https://teams.microsoft.com/l/chat/0/0?users=");
                }
                else
                {
                    url = url.Replace("sip:", "ms-sfb://call?id=");
                }
                var sip = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                view.Context.StartActivity(sip);
                return true;
            }
            if (url.StartsWith("sms:"))
            {
                // SMS
                var sms = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                view.Context.StartActivity(sms);
                return true;
            }

            // Only ordinary page loads reach here. The element is told loading has started, and
            // the view is repainted with the background color taken from it.
            element.IsLoading();
            view.SetBackgroundColor(BackColor);
            return false;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();
            return MyOverrideUrlLoading(view, url);
        }
	}
}

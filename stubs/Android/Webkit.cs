// Stand-in for Android's web view (Android.Webkit) and the phone's main thread (Android.OS.Looper):
// a plain browser that fetches pages with HttpClient and reports to its WebViewClient as Android does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net.Http;
using Android.OS;

namespace Android.OS
{
    /// <summary>
    /// The main thread: posted work runs one piece at a time on the thread that pumps it.
    /// </summary>
    internal sealed class Looper : SynchronizationContext
    {
        internal static readonly Looper Main = new Looper();

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int loads;

        internal int ThreadId { get; private set; }

        public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

        internal void Post(Action action) => queue.Add(action);

        internal void BeginLoad() => loads++;

        internal void EndLoad() => loads--;

        /// <summary>Runs the posted work until none is left and no page is on its way (30 s at most for one).</summary>
        internal void Pump()
        {
            ThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
            // Unlike Android's Looper, which runs until it is quit, this returns once the queue is
            // empty and no load is open. While a load is open, it waits up to 30 s for the next
            // piece of work.
            while (queue.TryTake(out var action, loads > 0 ? 30000 : 0))
            {
                action();
            }
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings
    {
        public bool SavePassword { get; set; }
    }

    public class WebView
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        // The credentials that each host accepted, sent again with later requests to it, for the whole app
        // (as a browser keeps a sign-in) until its cache is cleared.
        internal static readonly Dictionary<string, AuthenticationHeaderValue> Accepted = new Dictionary<string, AuthenticationHeaderValue>();

        WebViewClient client = new WebViewClient();

        public WebView(Context context) => Context = context;

        public Context Context { get; }

        public WebSettings Settings { get; } = new WebSettings();

        internal string Url { get; private set; }

        internal string Text { get; private set; } = "";

        internal List<string> Links { get; } = new List<string>();

        /// <summary>
        /// Empty here, while Android's turns on remote debugging of web content.
        /// </summary>
        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        /// <summary>
        /// Ignored, unlike Android, which paints the view's background in that color.
        /// </summary>
        public void SetBackgroundColor(Graphics.Color color)
        {
        }

        public void LoadUrl(string url)
        {
            if (url != null)
            {
                Looper.Main.Post(() => Load(url));
            }
        }

        public void Reload() => LoadUrl(Url);

        /// <summary>
        /// Ignores includeDiskFiles and forgets only the kept sign-ins, whereas Android's clears
        /// the view's resource cache.
        /// </summary>
        public void ClearCache(bool includeDiskFiles) => Accepted.Clear();

        /// <summary>The user taps a link: the client may take it over, else it loads here.</summary>
        internal void FollowLink(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)))
            {
                Load(url);
            }
        }

        async void Load(string url)
        {
            Url = url;
            Text = "";
            Links.Clear();
            var request = new WebResourceRequest(url);
            var host = new System.Uri(url).Host;
            Accepted.TryGetValue(host, out var credentials);
            Looper.Main.BeginLoad();
            try
            {
                while (true)
                {
                    HttpResponseMessage response;
                    try
                    {
                        response = await http.SendAsync(new HttpRequestMessage(HttpMethod.Get, url) { Headers = { Authorization = credentials } });
                    }
                    catch (HttpRequestException e) when (e.InnerException is AuthenticationException)
                    {
                        client.OnReceivedSslError(this, new SslErrorHandler(), new SslError());
                        return;
                    }
                    catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                    {
                        client.OnReceivedError(this, request, new WebResourceError());
                        return;
                    }
                    var status = (int)response.StatusCode;
                    var challenge = response.Headers.WwwAuthenticate.FirstOrDefault(header => header.Scheme == "Basic");
                    if (status == 401 && challenge != null)
                    {
                        var handler = new HttpAuthHandler();
                        client.OnReceivedHttpAuthRequest(this, handler, host, challenge.Parameter);
                        if ((credentials = handler.Credentials) == null)
                        {
                            return;
                        }
                        continue;
                    }
                    if (status >= 400)
                    {
                        client.OnReceivedHttpError(this, request, new WebResourceResponse(status));
                        return;
                    }
                    if (credentials != null)
                    {
                        Accepted[host] = credentials;
                    }
                    Show(await response.Content.ReadAsStringAsync());
                    // Reported once for the page, unlike Android, which reports each resource the
                    // page loads.
                    client.OnLoadResource(this, url);
                    return;
                }
            }
            finally
            {
                client.OnPageFinished(this, url);
                Looper.Main.EndLoad();
            }
        }

        void Show(string html)
        {
            // Keeps only the page's text and link targets, so no HTML is rendered and no script
            // runs, unlike Android's web view.
            Links.AddRange(Regex.Matches(html, "href=\"([^\"]*)\"").Select(link => new System.Uri(new System.Uri(Url), WebUtility.HtmlDecode(link.Groups[1].Value)).ToString()));
            Text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ").Trim());
        }
    }

    public class WebViewClient
    {
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) => handler.Cancel();

        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
        }

        public virtual void OnLoadResource(WebView view, string url)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    public class HttpAuthHandler
    {
        internal AuthenticationHeaderValue Credentials { get; private set; }

        public void Proceed(string username, string password) =>
            Credentials = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));

        public void Cancel() => Credentials = null;
    }

    /// <summary>
    /// Has neither Proceed nor Cancel, unlike Android's, so a page with a certificate error never
    /// loads.
    /// </summary>
    public class SslErrorHandler
    {
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
    }

    class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url) => Url = Net.Uri.Parse(url);

        public Net.Uri Url { get; }
    }

    public class WebResourceResponse
    {
        internal WebResourceResponse(int statusCode) => StatusCode = statusCode;

        public int StatusCode { get; }
    }

    public class WebResourceError
    {
    }
}

// Stand-in for the Xamarin.Forms Android platform (Forms.Init, FormsAppCompatActivity, WebViewRenderer, ToAndroid):
// only the members that the app's Android head calls, on the stand-in phone's main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        /// <summary>
        /// Ignores every flag, unlike Xamarin.Forms, which turns on the named experimental
        /// features.
        /// </summary>
        public static void SetFlags(params string[] flags)
        {
        }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // An alert stays on the screen until one of its buttons is tapped.
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName,
                (page, alert) => ((Platform.Android.FormsAppCompatActivity)activity).Alerts.Add(alert));
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Environment.CurrentManagedThreadId != Looper.Main.ThreadId;

            /// <summary>
            /// Always Unspecified here, unlike Xamarin.Forms on Android, which reports whether the
            /// device is in light or dark mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.Main.Post(action);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 14 : size == NamedSize.Large ? 22 : 18;

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(state => Looper.Main.Post(() =>
                {
                    if (!callback()) timer.Dispose();
                }), null, interval, interval);
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// Returns an empty size request without measuring, unlike Xamarin.Forms, which
            /// measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

            public Ticker CreateTicker() => throw new NotSupportedException();

            public string GetHash(string input) => throw new NotSupportedException();

            public string GetMD5Hash(string input) => throw new NotSupportedException();

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Throws here, unlike Xamarin.Forms on Android, which opens the address in another
            /// app.
            /// </summary>
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();

            public void QuitApplication() => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color(Channel(self.A, 24) | Channel(self.R, 16) | Channel(self.G, 8) | Channel(self.B, 0));

        static int Channel(double value, int shift) => (int)(Math.Max(0, value) * 255) << shift;
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        internal readonly List<AlertArguments> Alerts = new List<AlertArguments>();

        internal readonly Dictionary<Element, WebViewRenderer> Renderers = new Dictionary<Element, WebViewRenderer>();

        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Looper.Main.Post(Render);
            };
            Looper.Main.Post(Render);
        }

        /// <summary>
        /// Puts the app's page on the screen: each element is enabled on the platform, and each one that has
        /// an exported renderer gets it.
        /// </summary>
        void Render()
        {
            var page = Application.Current.MainPage;
            foreach (var element in new Element[] { page }.Concat(((IElementController)page).Descendants()))
            {
                ((VisualElement)element).IsPlatformEnabled = true;
                // Only elements with a registered handler get a renderer, and always as a
                // WebViewRenderer. In Xamarin.Forms, every element gets its own native renderer.
                if (!Renderers.ContainsKey(element) && Registrar.Registered.GetHandlerTypeForObject(element) != null)
                {
                    var renderer = Registrar.Registered.GetHandlerForObject<WebViewRenderer>(element, this);
                    Renderers[element] = renderer;
                    renderer.SetElement((WebView)element);
                }
            }
        }
    }

    public class WebViewRenderer : IRegisterable, IWebViewDelegate
    {
        public WebViewRenderer(Context context) => Context = context;

        protected Context Context { get; }

        public global::Android.Webkit.WebView Control { get; private set; }

        public WebView Element { get; private set; }

        protected virtual global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (Control == null)
            {
                Control = CreateNativeControl();
            }
            e.NewElement.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == WebView.SourceProperty.PropertyName) Element.Source?.Load(this);
            };
            e.NewElement.ReloadRequested += (sender, args) => Control.Reload();
        }

        internal void SetElement(WebView element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<WebView>(oldElement, element));
        }

        public void LoadUrl(string url) => Control.LoadUrl(url);

        /// <summary>
        /// Throws here, unlike Xamarin.Forms, which shows the HTML in the web view against the base
        /// URL.
        /// </summary>
        public void LoadHtml(string html, string baseUrl) => throw new NotSupportedException();
    }
}

/*
 * Starts the app in portrait with the splash theme, then switches to the main theme, sets up
 * Xamarin.Forms with legacy renderers and loads the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Valnotec.Executables.Clients.MobileUserApp.Droid
{
    [Activity(Label = "Valnotec", Icon = "@drawable/icon", Theme = "@style/Theme.Splash", Name ="valnotec.executables.clients.mobileuserapp.droid.MainActivity", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Set before base.OnCreate so the activity's views are built with the main theme
            // instead of the splash theme.
            base.SetTheme(Resource.Style.MainTheme);

            base.OnCreate(savedInstanceState);

            // Forms flags must be set before Forms.Init to take effect.
            global::Xamarin.Forms.Forms.SetFlags("UseLegacyRenderers");
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            LoadApplication(new App());
        }
    }
}

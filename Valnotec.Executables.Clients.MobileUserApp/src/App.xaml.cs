/*
 * Xamarin.Forms application root that switches between an options page and a main page by reacting
 * to events from their two view models. At startup, and after a Connect or Clear request from the
 * options page, valid connection options are copied into the main view model (URL, account name,
 * password) and the main page is reloaded. Otherwise the options page is shown. Failure events
 * from the main view model show an alert and then return to the options page. The showErrors flag
 * is cleared on sleep and set again around reloads, so connect and certificate alerts are held
 * back until a fresh load is attempted.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Valnotec.Executables.Clients.MobileApp.Common.Resx;
using Valnotec.Executables.Clients.MobileUserApp.Helpers;
using Valnotec.Executables.Clients.MobileUserApp.ViewModels;
using Valnotec.Executables.Clients.MobileUserApp.Views.MainPage;
using Valnotec.Executables.Clients.MobileUserApp.Views.OptionPage;
using Xamarin.Forms;

namespace Valnotec.Executables.Clients.MobileUserApp
{
    public partial class App
    {
        private readonly IConnectivity connectivity;
        private readonly MainViewModel mainViewModel;
        private MainPage mainPage;
        private readonly OptionsPage optionsPage;
        private readonly OptionsViewModel optionsViewModel;
        private readonly SettingsRepository settingsRepository;
        /// <summary>
        /// Gates only the ConnectFailed and BadCertificate alerts; the authentication-failed alert
        /// is shown regardless of this flag.
        /// </summary>
        private bool showErrors;
        /// <summary>
        /// MinValue means the app has not slept yet, so OnResume skips the timed reload.
        /// </summary>
        private DateTime lastSleep = DateTime.MinValue;

        public App()
        {
            // Copies the UI culture into the default culture, so threads started later format
            // values the same way as the UI language.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(CultureInfo.CurrentUICulture.ToString());
            InitializeComponent();
            settingsRepository = new SettingsRepository();
            connectivity = Plugin.Connectivity.CrossConnectivity.Current;
            optionsViewModel = new OptionsViewModel(settingsRepository, connectivity);
            optionsViewModel.Connect += OptionsViewModel_Connect;
            optionsViewModel.Clear += OptionsViewModel_Clear;
            optionsViewModel.ViewModeChanged += OptionsViewModel_ViewModeChanged;
            optionsPage = new OptionsPage(optionsViewModel);
            mainViewModel = new MainViewModel();
            mainViewModel.OptionSelected += MainViewModel_OptionSelected;
            mainViewModel.AuthFailed += MainViewModel_AuthFailed;
            mainViewModel.ConnectFailed += MainViewModel_ConnectFailed;
            mainViewModel.BadCertificate += MainViewModel_BadCertificate;
            mainPage = new MainPage(mainViewModel);

            if (optionsViewModel.IsValidConnectionOptions)
            {
                var url = CreateUrl();
                if (url == null)
                    SetOptionPage();
                else
                { 
                    mainViewModel.Url = url;
                    mainViewModel.Username = optionsViewModel.AccountName;
                    mainViewModel.Password = optionsViewModel.Password;
                    // Set before Reload, so a failure raised by this first load produces an alert.
                    showErrors = true;
                    SetMainPage();
                    mainPage.Reload();
                }
            }
            else
                SetOptionPage();
        }

        private void SetOptionPage()
        {
            MainPage = CreateNavPage(optionsPage);
        }

        private void SetMainPage()
        {
            MainPage = CreateNavPage(mainPage);
        }
        
        private string CreateUrl()
        {
            return optionsViewModel.Url;
        }

        private NavigationPage CreateNavPage(Page page)
        {
            return new NavigationPage(page)
            {
                BarBackgroundColor = Color.FromHex("201f1f"),
                BarTextColor = Color.White
            };
        }

        private void MainViewModel_BadCertificate(object sender, EventArgs e)
        {
            // Stays silent while errors are suppressed, for example after sleeping on a resume
            // that did not trigger a reload.
            if (!showErrors)
                return;
            // The alert and the swap of MainPage are posted to the UI thread. SetOptionPage runs
            // only after the user dismisses the alert.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(AppResources.ConnectFailedCaption, AppResources.BadCertificate, AppResources.Ok);
                SetOptionPage();
            });
        }

        /// <summary>
        /// Defaulted parameters let Refresh call this handler directly without event arguments.
        /// </summary>
        private void MainViewModel_ConnectFailed(object sender = null, EventArgs e = null)
        {
            if (!showErrors)
                return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(AppResources.ConnectFailedCaption, AppResources.FailedConnect, AppResources.Ok);
                SetOptionPage();
            });
        }

        private void MainViewModel_AuthFailed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(AppResources.AuthenticationFailedCaption, AppResources.AuthenticationFailed, AppResources.Ok);
                SetOptionPage();
            });
        }

        private void MainViewModel_OptionSelected(object sender, EventArgs e)
        {
            SetOptionPage();
        }

        private void OptionsViewModel_ViewModeChanged(object sender, EventArgs e)
        {
            // Clearing and then reassigning the same view model forces every binding to
            // re-evaluate. Reassigning the same object alone would not register as a change.
            optionsPage.BindingContext = null;
            optionsPage.BindingContext = optionsViewModel;
        }

        private void OptionsViewModel_Connect(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Invalid options leave the current page untouched; nothing is shown.
            if (optionsViewModel.IsValidConnectionOptions)
            {
                var url = CreateUrl();
                if (url == null)
                {
                    // Enabled first so the alert below is not suppressed after a sleep.
                    showErrors = true;
                    MainViewModel_ConnectFailed();
                }
                else
                {
                    mainViewModel.Url = url;
                    mainViewModel.Username = optionsViewModel.AccountName;
                    mainViewModel.Password = optionsViewModel.Password;
                    // A new MainPage replaces the field on each refresh. OnResume compares the
                    // navigation page's current page against this instance.
                    mainPage = new MainPage(mainViewModel);
                    SetMainPage();
                    showErrors = true;
                    mainPage.Reload();
                }
            }
        }

        private void OptionsViewModel_Clear(object sender, EventArgs e)
        {
            // Empties the web cache, then reconnects through the same path as Connect.
            DependencyService.Get<IWebUtils>().ClearWebCache();
            OptionsViewModel_Connect(sender, e);
        }
        
        protected override void OnStart()
        {
            Console.WriteLine("OnStart");
        }

        protected override void OnSleep()
        {
            // Recorded for the 60-second check in OnResume; clearing showErrors hides alerts from
            // loads still running in the background.
            lastSleep = DateTime.Now;
            showErrors = false;
            Console.WriteLine("OnSleep");
        }

        protected override void OnResume()
        {
            Console.WriteLine("OnResume");
            // The main page is kept only if the options are valid, the network is connected, and
            // the root navigation page is currently showing mainPage. Any other case falls back to
            // the options page.
            if (optionsViewModel.IsValidConnectionOptions && optionsViewModel.IsNetworkConnected && (MainPage as NavigationPage)?.CurrentPage == mainPage)
            {
                // Reloads only after more than 60 seconds asleep. After a 45-second pause the page
                // is left as it is and showErrors stays false.
                if (lastSleep != DateTime.MinValue && (DateTime.Now - lastSleep) > TimeSpan.FromSeconds(60))
                {
                    mainPage.Reload();
                    showErrors = true;
                }
            }
            else
                SetOptionPage();
            
        }

        private Task DisplayAlert(string title, string message, string cancel)
        {
            // Alerts are shown through whichever page is currently the root.
            return MainPage.DisplayAlert(title, message, cancel);
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valnotec.Executables.Clients.MobileUserApp.ViewModels;

namespace Valnotec.Executables.Clients.MobileUserApp.Views.MainPage
{
    /// <summary>
    /// This Page shows the portal in an <see cref="AuthWebView"/> and passes its failures on to the view model.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        private MainViewModel mainViewModel;

        public MainPage(MainViewModel mainViewModel)
        {
            BindingContext = this.mainViewModel = mainViewModel;
            InitializeComponent();
            authWebView.AuthFailed += (sender, e) => mainViewModel.OnAuthFailed();
            authWebView.ConnectFailed += (sender, e) => mainViewModel.OnConnectFailed();
            authWebView.BadCertificate += (sender, e) => mainViewModel.OnBadCertificate();
            authWebView.Loading += (sender, e) => IsBusy = true;
            authWebView.Loaded += (sender, e) => IsBusy = false;
        }

        /// <summary>
        /// Hands the view model's Url and account to the web view and loads the Url again; a web view
        /// not shown yet loads it when its renderer starts.
        /// </summary>
        public void Reload()
        {
            authWebView.Url = mainViewModel.Url;
            authWebView.Username = mainViewModel.Username;
            authWebView.Password = mainViewModel.Password;
            authWebView.IsLoading();
            authWebView.Reload();
        }
    }
}

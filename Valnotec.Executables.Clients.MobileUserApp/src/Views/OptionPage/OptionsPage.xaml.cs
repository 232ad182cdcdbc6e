using Valnotec.Executables.Clients.MobileUserApp.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valnotec.Executables.Clients.MobileUserApp.ViewModels.Helpers;
using Valnotec.Executables.Clients.MobileUserApp.ViewModels;

namespace Valnotec.Executables.Clients.MobileUserApp.Views.OptionPage
{
    /// <summary>
    /// This Page lets the user enter the sign-in address, the password and the advanced connection settings and connect to the server.
    /// </summary>
    /// <remarks>Hierarchy informations:
    /// <br>Related Page: <see cref="OptionsPage"/></br>
    /// <br>Upper Level: <see cref="OptionsViewModel"/></br>
    /// <br>Low Level: AdvancedOptions (StackLayout)</br>
    /// </remarks>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsPage : ContentPage
    {
        private OptionsViewModel optionsViewModel;

        /// <summary>
        /// The page keeps the given view model; it does not create one.
        /// </summary>
        public OptionsPage(OptionsViewModel optionsViewModel)
        {
            // BindingContext is set before InitializeComponent so the XAML bindings and the
            // advanced section's IsVisible resolve against the view model as they are created,
            // rather than binding to a null context first.
            BindingContext = this.optionsViewModel = optionsViewModel;
            InitializeComponent();
        }
    }
}

/*
 * Looks up strings from the AppResources resource manager, using AppResources.Culture when it is
 * set and otherwise the current UI culture. TranslateExtension exposes this lookup to XAML: each
 * use of the extension builds a new Localizer and translates its Text. A null name or a resource
 * that is not found yields an empty string rather than null.
 */
using System;
using System.Resources;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valnotec.Executables.Clients.MobileApp.Common.Resx;

namespace Valnotec.Executables.Clients.MobileUserApp.Resx {
    public class Localizer : ILocalizer {
        /// <summary>
        /// Fixed at construction, so a later change to AppResources.Culture does not affect an
        /// existing instance.
        /// </summary>
        readonly CultureInfo ci;

        const string ResourceId = "Valnotec.Executables.Clients.MobileUserApp.Resx.AppResources";

        public Localizer() {
            ci = AppResources.Culture;
            if (ci == null) {
                ci = CultureInfo.CurrentUICulture;
            }
        }

        public string Translate(string resourceName) {
            if (resourceName == null) {
                return "";
            }

            var result = AppResources.ResourceManager.GetString(resourceName, ci);

            if (result == null) {
                result = "";
            }

            return result;
        }
    }

    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension {
        readonly ILocalizer localizer;

        public TranslateExtension() {
            localizer = new Localizer();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) {
            return localizer.Translate(Text);
        }
    }
}

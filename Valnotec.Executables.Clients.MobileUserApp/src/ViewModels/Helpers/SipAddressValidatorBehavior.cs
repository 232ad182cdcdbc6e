/*
 * Checks whether an entry's text has the shape of an address and recolors the entry after each
 * text change. The same check is also available as the static IsValid.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Valnotec.Executables.Clients.MobileUserApp.ViewModels.Helpers {
    /// <summary>
    /// Marks the entry red while its text is not a sign-in address (name@domain).
    /// </summary>
    public class SipAddressValidatorBehavior : Behavior<Entry> {
        public static bool IsValid(string address) {
            // Accepts one or more characters that are neither @ nor whitespace, an @, then the
            // same again. "a@b" passes, while "a@b@c", "a b@c" and "a@" fail. Null or "" is false
            // without running the regex.
            return !string.IsNullOrEmpty(address) && Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+$");
        }

        protected override void OnAttachedTo(Entry entry) {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry) {
            // Unsubscribing here stops the detached entry from still calling this behavior.
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// Color.Default gives the entry back its normal text color rather than a fixed one.
        /// </summary>
        void OnTextChanged(object sender, TextChangedEventArgs e) {
            ((Entry)sender).TextColor = IsValid(e.NewTextValue) ? Color.Default : Color.Red;
        }
    }
}

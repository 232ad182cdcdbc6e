/*
 * Checks OptionsViewModel and Localizer. Each test builds the view model on a new
 * SettingsRepository and a Network that the test switches itself. The constructor first gives each
 * test an empty settings folder, so saved values come only from what the test sets.
 */
using System;
using System.IO;
using Plugin.Connectivity.Abstractions;
using Valnotec.Executables.Clients.MobileUserApp.Resx;
using Valnotec.Executables.Clients.MobileUserApp.ViewModels;
using Xunit;

namespace Valnotec.Tests
{
    public class OptionsTests
    {
        /// <summary>The network as the test sets it.</summary>
        class Network : IConnectivity
        {
            /// <summary>
            /// Starts disconnected, so a new view model shows the network warning.
            /// </summary>
            public bool IsConnected { get; private set; }

            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

            /// <summary>
            /// The state is set before the event, so handlers that read IsConnected see the new
            /// value.
            /// </summary>
            public void Change(bool connected)
            {
                IsConnected = connected;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs());
            }
        }

        /// <summary>Points the settings store at a new empty folder, as on a phone where nothing was saved.</summary>
        internal static void FreshSettings()
        {
            // A new GUID folder for each call keeps runs apart; on Linux, .NET places
            // LocalApplicationData under XDG_DATA_HOME when it is set.
            var folder = Path.Combine(Path.GetTempPath(), "valnotec-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        public OptionsTests() => FreshSettings();

        [Fact]
        public void ConnectNeedsASignInAddressAndTheNetwork()
        {
            var network = new Network();
            var options = new OptionsViewModel(new SettingsRepository(), network);
            var changes = 0;
            options.ConnectCommand.CanExecuteChanged += (sender, e) => changes++;
            Assert.True(options.ShowNetworkNotAvail);

            options.SfbAccount = "user";
            Assert.False(options.IsValidConnectionOptions);
            options.SfbAccount = "user@example.test";
            Assert.True(options.IsValidConnectionOptions);
            Assert.False(options.ConnectCommand.CanExecute(null));

            network.Change(true);
            Assert.True(options.ConnectCommand.CanExecute(null));
            Assert.False(options.ShowNetworkNotAvail);
            // The two SfbAccount assignments and the one network change each raise
            // CanExecuteChanged: 2 + 1 = 3.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void SettingsAreKeptAndTheAccountFallsBackToTheSignInAddress()
        {
            var options = new OptionsViewModel(new SettingsRepository(), new Network());
            Assert.Equal("", options.Server);
            options.SfbAccount = "user@example.test";
            // A blank domain account does not count, so AccountName falls back to the sign-in
            // address.
            options.DomainAccount = " ";
            Assert.Equal("user@example.test", options.AccountName);

            options.DomainAccount = "EXAMPLE\\user";
            // A second view model reads the domain account back from the file, as after a restart.
            var restarted = new OptionsViewModel(new SettingsRepository(), new Network());
            Assert.Equal("EXAMPLE\\user", restarted.AccountName);
        }

        [Fact]
        public void AdvancedOptionsShowAndHide()
        {
            var options = new OptionsViewModel(new SettingsRepository(), new Network());
            var modeChanges = 0;
            options.ViewModeChanged += (sender, e) => modeChanges++;
            Assert.False(options.HideAdvanced);

            // Each command flips the two flags and raises ViewModeChanged once, hence the count of
            // 2.
            options.ShowAdvancedCommand.Execute(null);
            Assert.True(options.HideAdvanced);
            Assert.False(options.ShowAdvanced);
            options.HideAdvancedCommand.Execute(null);
            Assert.True(options.ShowAdvanced);
            Assert.Equal(2, modeChanges);
        }

        [Fact]
        public void LocalizerTranslatesKnownKeysAndGivesEmptyTextOtherwise()
        {
            var localizer = new Localizer();
            Assert.Equal("Connect", localizer.Translate("Connect"));
            // Unknown keys and null give empty text, not the key itself.
            Assert.Equal("", localizer.Translate("NoSuchKey"));
            Assert.Equal("", localizer.Translate(null));
        }
    }
}

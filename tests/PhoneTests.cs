/*
 * Runs the app's Android head through Phone, which takes text commands such as type, tap, link,
 * sleep and resume and returns the screen as text. Each test gets an empty settings folder and its
 * own LocalServer, whose Answer plays the portal. There, /api/auth chooses OAuth2 or Basic sign-in
 * by the oauth2 flag, /agent/mobile is the OAuth2 page, and /Agent checks Basic credentials
 * against accounts. The failing flag turns page loads into 500s, while requests and challenges
 * count page loads and 401 answers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using StandIn;
using Valnotec.Executables.Clients.MobileUserApp;
using Valnotec.Executables.Clients.MobileUserApp.Droid;
using Valnotec.Executables.Clients.MobileUserApp.Helpers;
using Xamarin.Forms;
using Xunit;

namespace Valnotec.Tests
{
    /// <summary>The app's Android head on the stand-in phone, against a portal served here.</summary>
    public class PhoneTests : IDisposable
    {
        /// <summary>
        /// The path and query the app adds to a server address for Basic sign-in.
        /// </summary>
        const string Agent = "/Agent?mode=Mobile&theme=dark";
        /// <summary>
        /// One link for each scheme the app is expected to hand to another app.
        /// </summary>
        const string Links = "<a href=\"mailto:support@example.test?subject=Hi\">Mail</a> <a href=\"tel:+15550100\">Call</a> "
            + "<a href=\"sip:agent@example.test\">Chat</a> <a href=\"sms:+15550100\">Text</a>";

        readonly Dictionary<string, string> accounts = new Dictionary<string, string> { ["user@example.test"] = "secret", ["EXAMPLE\\other"] = "other-secret" };
        readonly LocalServer portal;
        bool oauth2;
        bool failing;
        int requests;
        int challenges;

        public PhoneTests()
        {
            OptionsTests.FreshSettings();
            portal = new LocalServer(Answer);
        }

        public void Dispose() => portal.Dispose();

        string Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            // Auth lookups return before requests is counted, so it counts only page loads.
            if (path == "/api/auth") return oauth2 ? "{\"Tenant\":\"t\",\"NativeAppId\":\"n\",\"WebAppUri\":\"w\"}" : "{}";
            requests++;
            if (path == "/agent/mobile") return "OAuth2 sign-in " + Links;
            // When failing is set, every page answers 500; otherwise any other path answers 404.
            if (failing || path != "/Agent")
            {
                response.StatusCode = failing ? 500 : 404;
                return "";
            }
            // Without an Authorization header, the text after the 6 characters of "Basic " is
            // empty and decodes to empty text; Split then yields one part, so the length check
            // fails and the request is challenged.
            var account = Encoding.UTF8.GetString(Convert.FromBase64String((request.Headers["Authorization"] ?? "Basic ").Substring(6))).Split(':', 2);
            if (account.Length == 2 && accounts.TryGetValue(account[0], out var password) && password == account[1]) return "signed in as " + account[0] + " " + Links;
            challenges++;
            response.StatusCode = 401;
            response.AddHeader("WWW-Authenticate", "Basic realm=\"Portal\"");
            return "";
        }

        static Phone Start() => new Phone(typeof(MainActivity).Assembly);

        Phone Connect(string signIn, string password, string server)
        {
            var phone = Start();
            phone.Do("type 1 " + signIn);
            phone.Do("type 2 " + password);
            phone.Do("tap Show advanced options");
            phone.Do("type 4 " + server);
            // Connect followed by a newline shows the button is not marked disabled.
            Assert.Contains("button: Connect\n", phone.Screen());
            return phone;
        }

        [Fact]
        public void StartWithoutSettingsShowsTheOptionsPage()
        {
            var screen = Start().Screen();
            Assert.Contains("[bar #FF201F1F, text #FFFFFFFF] Options", screen);
            Assert.Contains("label: Sign-in address\nentry 1:", screen);
            Assert.Contains("button: Connect (disabled)", screen);
        }

        [Fact]
        public void ConnectShowsThePortalSignedInAndTheNextStartOpensIt()
        {
            var screen = Connect("user@example.test", "secret", portal.Url).Do("tap Connect");
            Assert.Contains("web: " + portal.Url + Agent + "\n  signed in as user@example.test", screen);
            Assert.Contains("toolbar: Options", screen);
            Assert.DoesNotContain("busy", screen);

            // A new Phone opens the signed-in portal without tapping Connect, since the settings
            // were saved to the file.
            Assert.Contains("signed in as user@example.test", Start().Screen());
        }

        [Fact]
        public void ConnectWithoutAServerFoundShowsConnectFailed()
        {
            // FreePort gives a port nothing listens on, so the connect cannot reach a server.
            var phone = Connect("user@example.test", "secret", "http://127.0.0.1:" + LocalServer.FreePort());
            Assert.Contains("alert: Connect failed: ", phone.Do("tap Connect"));
            Assert.Contains("button: Connect\n", phone.Do("tap OK"));
        }

        [Fact]
        public void AWrongPasswordIsTriedTwiceThenAuthenticationFails()
        {
            var phone = Connect("user@example.test", "wrong", portal.Url);
            Assert.Contains("alert: Authentication failed: ", phone.Do("tap Connect"));
            // Requests sent without credentials are challenged too, so the count of 3 covers those
            // as well as the wrong password.
            Assert.Equal(3, challenges);
            // After the failed sign-in, the web helper's result is expected to be 401.
            Assert.Equal(401, DependencyService.Get<IWebUtils>().GetResult());
            Assert.Contains("] Options\n", phone.Do("tap OK"));
        }

        [Fact]
        public void ChangeUserClearsTheSignInAndConnectsAsTheNewUser()
        {
            var phone = Connect("user@example.test", "secret", portal.Url);
            phone.Do("tap Connect");
            Assert.Contains("] Options\n", phone.Do("tap Options"));
            // Entry 3 takes the domain account; the portal accepts EXAMPLE\other only with
            // other-secret, so both must reach the new sign-in.
            phone.Do("type 2 other-secret");
            phone.Do("type 3 EXAMPLE\\other");
            Assert.Contains("signed in as EXAMPLE\\other", phone.Do("tap Change User"));
        }

        [Fact]
        public void LinksGoToThePhoneAppsAndOtherUrlsLoadInThePortal()
        {
            oauth2 = true;
            var phone = Connect("user@example.test", "secret", portal.Url);
            Assert.Contains("OAuth2 sign-in", phone.Do("tap Connect"));
            // After the OAuth2 sign-in, a sip link opens a web chat address for the same user;
            // after Basic sign-in it opens an ms-sfb call instead.
            Assert.Contains("intent: android.intent.action.VIEW data=https://teams.microsoft.com/l/chat/0/0?users=agent@example.test", phone.Do("link sip:agent@example.test"));

            oauth2 = false;
            phone.Do("tap Options");
            phone.Do("tap Connect");
            Assert.Contains("intent: android.intent.action.VIEW data=ms-sfb://call?id=agent@example.test", phone.Do("link sip:agent@example.test"));
            // A mailto link becomes a SEND intent whose EMAIL extra holds only the address; the
            // newline shows nothing follows it on that line.
            Assert.Contains("intent: android.intent.action.SEND type=application/octet-stream android.intent.extra.EMAIL=support@example.test\n",
                phone.Do("link mailto:support@example.test?subject=Hi"));
            Assert.Contains("intent: android.intent.action.DIAL data=tel:+15550100", phone.Do("link tel:+15550100"));
            Assert.Contains("intent: android.intent.action.VIEW data=sms:+15550100", phone.Do("link sms:+15550100"));
            // A link back to the portal loads in the web view with the sign-in and starts no
            // intent.
            var screen = phone.Do("link " + portal.Url + Agent + "&view=2");
            Assert.Contains("web: " + portal.Url + Agent + "&view=2\n  signed in as user@example.test", screen);
            Assert.DoesNotContain("intent:", screen);
        }

        [Fact]
        public void OtherHostsGetNoSignInA404PassesAndABadCertificateEndsTheVisit()
        {
            var phone = Connect("user@example.test", "secret", portal.Url);
            phone.Do("tap Connect");
            var screen = phone.Do("link " + portal.OtherHostUrl + Agent);
            Assert.Equal(2, challenges);
            Assert.DoesNotContain("signed in", screen);
            Assert.DoesNotContain("alert:", screen);
            Assert.DoesNotContain("alert:", phone.Do("link " + portal.Url + "/missing"));

            using var tls = new TcpListener(IPAddress.Loopback, 0);
            tls.Start();
            // A self-signed certificate valid from a day ago to a day ahead; the server side
            // accepts one connection in the background, and the app must refuse the certificate
            // and end the visit with an alert.
            var certificate = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            Task.Run(async () => await new SslStream((await tls.AcceptTcpClientAsync()).GetStream()).AuthenticateAsServerAsync(certificate));
            screen = phone.Do("link https://127.0.0.1:" + ((IPEndPoint)tls.LocalEndpoint).Port + "/");
            Assert.Contains("alert: Connect failed: The server's certificate is not valid. [OK]", screen);
        }

        [Fact]
        public void ResumeReloadsOnlyAfterAMinuteAsleep()
        {
            var phone = Connect("user@example.test", "secret", portal.Url);
            phone.Do("tap Connect");
            // Sleeping and resuming straight away must not load the page again.
            var loads = requests;
            phone.Do("sleep");
            phone.Do("resume");
            Assert.Equal(loads, requests);

            // With failing set, a reload shows up as a Connect failed alert.
            failing = true;
            phone.Do("sleep");
            // Sets App's private lastSleep to 61 seconds ago through reflection, just over the
            // minute, so that resume reloads; this depends on that field name.
            typeof(App).GetField("lastSleep", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Application.Current, DateTime.Now.AddSeconds(-61));
            Assert.Contains("alert: Connect failed: ", phone.Do("resume"));
            Assert.Equal(loads + 1, requests);
        }
    }
}

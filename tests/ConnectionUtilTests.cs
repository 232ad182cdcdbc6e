/*
 * Checks how ConnectionUtil picks the portal address. It is picked from a server's /api/auth
 * reply, swapped between Eval calls on a LocalServer, or from the sign-in domain alone. For the
 * domain case, dnsmasq on a free loopback port answers the lookups that VALNOTEC_DNS_SERVER points
 * to, and the https requests are answered in memory. The string helpers are checked last.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Valnotec.Libs.ConnectionUtils;
using Xunit;

namespace Valnotec.Tests
{
    public class ConnectionUtilTests
    {
        const string Windows = "/Agent?mode=Mobile&theme=dark";

        /// <summary>ConnectionUtil with the https requests to the alias host answered here.</summary>
        class AnsweredConnectionUtil : ConnectionUtil
        {
            public Func<string, string> Answer;

            /// <summary>
            /// No https connection is made: every request goes to Answer, which must be set before
            /// Eval or the null delegate throws.
            /// </summary>
            public override string WebRequest(string url) => Answer(url);
        }

        [Fact]
        public void EvalWithServerUrlPicksTheSignInFromApiAuth()
        {
            var answer = "";
            // The handler reads answer at each request, so reassigning it between Eval calls
            // changes the reply; every other path gets an empty body.
            using var server = new LocalServer((request, response) => request.Url.AbsolutePath == "/api/auth" ? answer : "");
            var util = new ConnectionUtil();

            answer = "{\"Tenant\":\"t\",\"NativeAppId\":\"n\",\"WebAppUri\":\"w\"}";
            Assert.Equal(server.Url + "/agent/mobile", util.Eval(server.Url, "user@example.test"));
            Assert.True(util.IsOauth2);

            answer = "{\"Tenant\":\"t\",\"WebAppUri\":\"w\"}";
            Assert.Equal(server.Url + Windows, util.Eval(server.Url, "user@example.test"));
            Assert.False(util.IsOauth2);

            // A reply that is not the JSON object, or a port where nothing listens, makes Eval
            // return null.
            answer = "Response Status Code does not indicate success: 500";
            Assert.Null(util.Eval(server.Url, "user@example.test"));
            Assert.Null(util.Eval("http://127.0.0.1:" + LocalServer.FreePort(), "user@example.test"));
        }

        [Fact]
        public void EvalWithSignInAddressOnlyFindsTheServerThroughTheAlias()
        {
            var port = LocalServer.FreePort();
            using var dnsmasq = Process.Start("dnsmasq", "--keep-in-foreground --no-hosts --no-resolv --bind-interfaces --listen-address=127.0.0.1 "
                + $"--port={port} --cname=icclient.example.test,portal.example.test --host-record=portal.example.test,127.0.0.1");
            Environment.SetEnvironmentVariable("VALNOTEC_DNS_SERVER", "127.0.0.1:" + port);
            try
            {
                var util = new AnsweredConnectionUtil();
                util.Answer = url => url == "https://portal.example.test/hosting/hostingapi/hosting/lookup/bydomain/example.test" ? "tenant1"
                    : url.EndsWith("/api/auth") ? "{}" : "Not Found";
                // dnsmasq starts in the background, so this waits up to 50 × 100 ms = 5 s until
                // the alias resolves.
                for (var tries = 0; tries < 50 && util.GetDNSAlias("icclient.example.test") == null; tries++) Thread.Sleep(100);

                // example.test resolves through the alias to portal.example.test, whose lookup
                // gives tenant1; other.test has no alias record. The auth reply has no
                // NativeAppId, so both addresses end in the Agent path.
                Assert.Equal("https://portal.example.test/tenant1" + Windows, util.Eval("", "user@example.test"));
                Assert.Equal("https://icclient.other.test" + Windows, util.Eval(null, "user@other.test"));

                util.Answer = url => url.EndsWith("/api/auth") ? "{}" : "Not Found";
                Assert.Null(util.Eval("", "user@example.test"));
            }
            finally
            {
                // The variable is process-wide and the tests run one at a time, so it is cleared
                // before the next test.
                Environment.SetEnvironmentVariable("VALNOTEC_DNS_SERVER", null);
                dnsmasq.Kill();
            }
        }

        [Fact]
        public void HelpersSplitTheSignInAddressAndBuildUrls()
        {
            var util = new ConnectionUtil();
            // The domain is the text after the last @, empty when nothing follows it and null when
            // there is no @.
            Assert.Equal("example.test", util.GetDomainFromLyncSignIn("first@last@example.test"));
            Assert.Equal("", util.GetDomainFromLyncSignIn("user@"));
            Assert.Null(util.GetDomainFromLyncSignIn("user"));
            Assert.Equal("https://host", util.GetUrlFromHostname("host"));
            Assert.Null(util.GetUrlFromHostname(""));
            Assert.Null(util.GetUrlFromHostname(null));
            Assert.True(util.IsURL("HTTP://host"));
            Assert.False(util.IsURL("host"));
            Assert.False(util.IsURL(null));
        }
    }
}

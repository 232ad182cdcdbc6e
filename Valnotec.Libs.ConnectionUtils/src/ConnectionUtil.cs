/*
 * Turns a server name or a sign-in address into the URL of an agent web page. Eval either uses
 * Server directly or builds the host "icclient.<domain>" from the account, resolves its CNAME and
 * asks the aliased host's lookup API for a path. It then fetches "/api/auth" and picks an OAuth2
 * or NTLM page suffix depending on whether the JSON holds all three settings. The isOauth2 field
 * is set by each Eval call and exposed through IsOauth2, so read that property only after Eval.
 * GetDNSAlias and WebRequest are virtual, so subclasses can replace both network calls.
 */
using DnsClient;
using DnsClient.Protocol;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;

namespace Valnotec.Libs.ConnectionUtils
{
    public class ConnectionUtil
    {
        public const string deafaultHostName = "icclient";
        public const string deafaultLookupUrl = "/hosting/hostingapi/hosting/lookup/bydomain/";
        public const string deafaultAuthUrl = "/api/auth";

        /// <summary>
        /// Only Eval writes this field, and every call resets it first.
        /// </summary>
        private bool isOauth2 = false;

        /// <summary>
        /// Asks the resolver (the public one unless VALNOTEC_DNS_SERVER is set) for a CNAME with caching off; returns null unless exactly one
        /// answer comes back, and drops the trailing root dot.
        /// </summary>
        public virtual string GetDNSAlias(string name)
        {
            // VALNOTEC_DNS_SERVER ("address[:port]") points the lookup at another resolver.
            var dnsServer = (Environment.GetEnvironmentVariable("VALNOTEC_DNS_SERVER") ?? "8.8.8.8:53").Split(':');
            var ipEndpoint = new IPEndPoint(IPAddress.Parse(dnsServer[0]), dnsServer.Length > 1 ? int.Parse(dnsServer[1]) : 53);
            var lookup = new LookupClient(new IPEndPoint[] { ipEndpoint })
            {
                UseCache = false
            };

            var response = lookup.Query(name, QueryType.CNAME, QueryClass.IN);

            // Empty or multi-record answers give null, and Eval then falls back to the plain host.
            // A single answer that is not a CNAME makes the cast below throw, and Eval's catch
            // turns that into null.
            if (response.Answers.Count != 1)
            {
                return null;
            }

            string aliasValue = ((CNameRecord)response.Answers[0]).CanonicalName;

            // "host.example.net." becomes "host.example.net", so the name can be used as a URL
            // host.
            if (aliasValue.EndsWith("."))
            {
                aliasValue = aliasValue.TrimEnd(new char[] { '.' });
            }

            return aliasValue;
        }


        /// <summary>
        /// Blocks until the response arrives and returns the body whatever the status code, so
        /// callers detect errors by looking for text in the body.
        /// </summary>
        public virtual string WebRequest(string url)
        {
            using (var httpClient = new HttpClient())
            using (var response = httpClient.GetAsync(url).Result)
            {
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        public string GetHostNameFromLyncSignIn(string lyncSignIn)
        {
            string domain;

            domain = GetDomainFromLyncSignIn(lyncSignIn);

            if (domain != null)
            {
                return deafaultHostName + "." + domain;
            }

            return null;
        }

        public string GetDomainFromLyncSignIn(string lyncSignIn)
        {
            int domainStartPos;

             domainStartPos = lyncSignIn.LastIndexOf('@');
            
            if (domainStartPos >= 0)
            {
                return lyncSignIn.Substring(domainStartPos + 1);
            }
            return null;
        }

        public string GetUrlFromLyncSignIn(string lyncSignIn)
        {
            return GetUrlFromHostname(GetHostNameFromLyncSignIn(lyncSignIn));
        }

        public string GetUrlFromHostname(string hostname)
        {
            if (hostname == null) { return null; }
            if (hostname.Length > 0) { return "https://" + hostname; }
            return null;
        }

        public bool IsURL(string url)
        {
            if (String.IsNullOrEmpty(url)) { return false; }
            // The scheme check ignores case.
            if ((url.ToLower().StartsWith("https://")) || (url.ToLower().StartsWith("http://"))) { return true; }
            return false;
        }

        public bool IsOauth2 { get { return isOauth2; } }

        /// <summary>
        /// A non-empty Server always wins; SfbAccount is used only when Server is empty.
        /// </summary>
        public string Eval(string Server, string SfbAccount)
        {
            string lyncHostName;

            string url = "";
            string webRequesturl;

            if ((String.IsNullOrEmpty(Server)) && (!String.IsNullOrEmpty(SfbAccount)))
            {
                bool CnameLookupOK;

                CnameLookupOK = false;
                lyncHostName = "";

                try
                {
                    lyncHostName = GetHostNameFromLyncSignIn(SfbAccount);
                    string lyncAlias = GetDNSAlias(lyncHostName);
                    if (lyncAlias != null)
                    {
                        System.Console.WriteLine("Alias:" + lyncAlias);
                        lyncHostName = lyncAlias;
                        CnameLookupOK = true;
                    }
                }
                catch
                {
                    return null;
                }

                if (CnameLookupOK)
                {
                    string urlRoot;

                    urlRoot = GetUrlFromHostname(lyncHostName);
                    webRequesturl = urlRoot + deafaultLookupUrl + GetDomainFromLyncSignIn(SfbAccount);
                    try
                    {
                        string lookupResult;

                        lookupResult = WebRequest(webRequesturl);

                        // The body counts as an error if it contains "status code" or "not found"
                        // in any case, or if it is shorter than three characters. Otherwise it is
                        // taken as a relative path.
                        if ((lookupResult.ToLower().Contains("status code")) || (lookupResult.ToLower().Contains("not found")) || (lookupResult.Length<3))
                        {
                            System.Console.WriteLine("Webrequest failed: " + webRequesturl + " " + lookupResult);
                            return null;
                        }

                        url = urlRoot + "/" + lookupResult;
                    }
                    catch
                    {
                        System.Console.WriteLine("Webrequest failed: " + webRequesturl + " ");
                        return null;
                    }

                }
                else
                {
                    url = GetUrlFromLyncSignIn(SfbAccount);
                    
                }

            }
            else
            {
                if ((!IsURL(Server)) && (!String.IsNullOrEmpty(Server)))
                {
                    url = GetUrlFromHostname(Server);
                }
                else
                {
                    url = Server;
                }
            }

            // The reset comes before the request, so a failed call never leaves a true value from
            // an earlier call.
            isOauth2 = false;
            webRequesturl = url + deafaultAuthUrl;
            try
            {
                string authResult = WebRequest(webRequesturl);
                // Unlike the lookup check, this match is case-sensitive.
                if (authResult.Contains("Status Code"))
                {
                    System.Console.WriteLine("Webrequest failed: " + webRequesturl + " " + authResult);
                    return null;
                }
                // Invalid JSON throws into the catch below. Absent fields stay null, and that
                // keeps the NTLM path.
                AzureAuthDataModel AzureData =  (AzureAuthDataModel) JsonConvert.DeserializeObject(authResult, typeof(AzureAuthDataModel));
                if ((AzureData != null) && (!String.IsNullOrEmpty(AzureData.NativeAppId)) && (!String.IsNullOrEmpty(AzureData.Tenant)) && (!String.IsNullOrEmpty(AzureData.WebAppUri)))
                {
                    isOauth2 = true;
                }
            }
            catch
            {
                System.Console.WriteLine("Webrequest failed: " + webRequesturl + " ");
                return null;
            }
            
            if (isOauth2)
            {
                url = url + "/agent/mobile";
                System.Console.WriteLine("Using Oauth2");
            }
            else
            {
                url = url + "/Agent?mode=Mobile&theme=dark";
                System.Console.WriteLine("Using NTLM " );
            }

            return url;
        }
    }
}

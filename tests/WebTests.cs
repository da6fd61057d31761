/*
 * Runs the example website in an ASP.NET application domain against a live WCF single sign-on
 * service on a free local port, and inspects the raw responses. WithServer hosts the service,
 * calls StartSite, and passes the test the service object, the site and the service's base URL.
 * StartSite copies the site into a temp folder, pointing its service address at that port, and
 * copies the assemblies into bin. Site.Get sends one request with an optional cookie and returns
 * status, headers and body as a single string. The tests cover tokens that are accepted, tokens
 * that are refused, and token timeout.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Alvitia.Model;
using Alvitia.Web.UI.AuthService;
using Xunit;

namespace ALVITIA.Tests
{
    public class WebTests
    {
        /// <summary>
        /// The example site (examples/WebSite) in an ASP.NET application domain, its SSO server pointed at the test's port.
        /// </summary>
        public class Site : MarshalByRefObject
        {
            /// <summary>
            /// Worker request that injects a Cookie header and records the status line and response
            /// headers as text.
            /// </summary>
            private class Request : SimpleWorkerRequest
            {
                private readonly string _cookie;
                /// <summary>
                /// Signalled by EndOfRequest; Get waits on it so headers and output are read only
                /// once the request has ended.
                /// </summary>
                private readonly ManualResetEvent _done = new ManualResetEvent(false);
                public readonly StringBuilder Headers = new StringBuilder();

                public Request(string page, string query, TextWriter output, string cookie)
                    : base(page, query, output)
                {
                    _cookie = cookie;
                }

                public override string GetKnownRequestHeader(int index)
                {
                    // Only the Cookie header is overridden; every other known header comes from
                    // the base request.
                    return index == HeaderCookie ? _cookie : base.GetKnownRequestHeader(index);
                }

                public override void SendStatus(int statusCode, string statusDescription)
                {
                    Headers.AppendFormat("{0} {1}\n", statusCode, statusDescription);
                }

                public override void SendKnownResponseHeader(int index, string value)
                {
                    // Known headers are converted to their names and written like unknown ones, so
                    // every header reads "Name: value".
                    SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
                }

                public override void SendUnknownResponseHeader(string name, string value)
                {
                    Headers.AppendFormat("{0}: {1}\n", name, value);
                }

                public override void EndOfRequest()
                {
                    _done.Set();
                }

                public void Wait()
                {
                    // Waits at most 30 seconds; after that, whatever has been captured is
                    // returned.
                    _done.WaitOne(TimeSpan.FromSeconds(30));
                }
            }

            public string Get(string page, string query, string cookie)
            {
                var output = new StringWriter();
                var request = new Request(page, query, output, cookie);
                HttpRuntime.ProcessRequest(request);
                request.Wait();
                // The result is the status line and headers, then a blank line, then the body,
                // like a raw HTTP response.
                return request.Headers + "\n" + output;
            }
        }

        private static Site StartSite(int ssoPort)
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            var output = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(Path.Combine(output, "site")))
            {
                // Every page is rewritten so its SSO address points at the test's port instead of
                // localhost:8090.
                File.WriteAllText(Path.Combine(dir, Path.GetFileName(file)), File.ReadAllText(file).Replace("localhost:8090", "localhost:" + ssoPort));
            }
            foreach (var file in new[] { "ALVITIA.Common.dll", "Alvitia.Model.dll", "Alvitia.Web.UI.dll", "ALVITIA.Tests.dll" })
            {
                // The test assembly is copied too, because the hosting domain loads the Site type
                // from bin.
                File.Copy(Path.Combine(output, file), Path.Combine(dir, "bin", file));
            }
            // Site derives from MarshalByRefObject, so the returned object is a proxy and each Get
            // runs inside the hosting domain.
            return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", dir);
        }

        private static void WithServer(Action<SsoServer.AuthenticateService, Site, string> run)
        {
            var port = Helpers.FreePort();
            // The service object is passed to ServiceHost, so the test can call Issue and End on
            // the same object the site queries over HTTP.
            var service = new SsoServer.AuthenticateService(60);
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(IAuthenticateService), new BasicHttpBinding(), "http://localhost:" + port + "/AuthenticateService");
            host.Open();
            try
            {
                run(service, StartSite(port), "http://localhost:" + port + "/");
            }
            finally
            {
                // The host is closed even when an assertion in the test fails.
                host.Close();
            }
        }

        [Fact]
        public void ValidTokenFromQueryOrCookieIsWelcomed()
        {
            WithServer((service, site, sso) =>
            {
                var token = service.Issue(new User { UserId = "alice", Email = "alice@example.org" }).TokenId;
                // The token is sent once in the query string and once in a cookie, and both must
                // produce the same welcome page.
                foreach (var result in new[] { site.Get("Default.aspx", "Token=" + token, null), site.Get("Default.aspx", "", "AuthenticateCookie=" + token) })
                {
                    Assert.StartsWith("200 OK\n", result);
                    // An accepted token is written back as the AuthenticateCookie.
                    Assert.Contains("Set-Cookie: AuthenticateCookie=" + token + ";", result);
                    Assert.Contains("Welcome To SSO !<br/>Token Id :" + token + "<br/>Account Id:alice<br/>", result);
                    Assert.Contains("Email:alice@example.org", result);
                    Assert.Contains("<a href='" + sso + "Logout?ReturnUrl=", result);
                }
            });
        }

        [Fact]
        public void RefusedTokenIsRedirectedToLoginAndCookieExpired()
        {
            WithServer((service, site, sso) =>
            {
                var ended = service.Issue(new User { UserId = "bob" }).TokenId;
                // The token is ended, so the site must refuse it just like an unknown one.
                service.End(ended);
                foreach (var result in new[] { site.Get("Default.aspx", "", "AuthenticateCookie=UNKNOWN"), site.Get("Default.aspx", "", "AuthenticateCookie=" + ended) })
                {
                    Assert.StartsWith("302 ", result);
                    Assert.Contains("Location: " + sso + "Login?ReturnUrl=", result);
                    // A refused token clears the cookie with an expiry one day back in UTC; only
                    // the date part is compared, so the time of the request does not matter.
                    Assert.Contains("Set-Cookie: AuthenticateCookie=; domain=; path=/; expires=" + DateTime.UtcNow.AddDays(-1).ToString("ddd, dd MMM yyyy"), result);
                    Assert.DoesNotContain("Welcome", result);
                }
            });
        }

        [Fact]
        public void TokenExpiresAfterItsTimeout()
        {
            // With a 60-second timeout, State is 1 for a new token and 0 once AuthTime is 61
            // seconds in the past.
            Assert.Equal(1, new Token { Timeout = 60 }.State);
            Assert.Equal(0, new Token { Timeout = 60, AuthTime = DateTime.Now.AddSeconds(-61) }.State);
        }
    }
}

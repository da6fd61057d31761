// Stand-in for the SSO server that PrivatePage signs users in with: a sign-in service, not rebuilt.
// It hosts the IAuthenticateService contract over WCF (basicHttpBinding) at http://localhost:{port}/AuthenticateService,
// keeps the tokens it issued in memory, and serves the login page (/Login) and the logout page (/Logout) on the same port.
// Run: mono SsoServer.exe [port, default 8090] [token timeout in seconds, default Keys.AUTHENTICATE_COOKIE_TIMEOUT]
using System;
using System.Collections.Concurrent;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Web;
using Alvitia.Common;
using Alvitia.Model;
using Alvitia.Web.UI.AuthService;

namespace SsoServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AuthenticateService : IAuthenticateService
    {
        private readonly ConcurrentDictionary<string, Token> _tokens = new ConcurrentDictionary<string, Token>();
        private readonly int _timeout;

        public AuthenticateService(int timeout)
        {
            _timeout = timeout;
        }

        public Token Issue(User user)
        {
            var token = new Token { User = user, Timeout = _timeout };
            _tokens[token.TokenId] = token;
            return token;
        }

        public void End(string tokenId)
        {
            Token token;
            if (tokenId != null) _tokens.TryRemove(tokenId, out token);
        }

        public bool CheckToken(string tokenId)
        {
            Token token;
            return tokenId != null && _tokens.TryGetValue(tokenId, out token) && token.State == 1;
        }

        public User GetUser(string tokenId)
        {
            Token token;
            return tokenId != null && _tokens.TryGetValue(tokenId, out token) ? token.User : null;
        }
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            var service = new AuthenticateService(args.Length > 1 ? int.Parse(args[1]) : Keys.AUTHENTICATE_COOKIE_TIMEOUT);

            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(IAuthenticateService), new BasicHttpBinding(), "http://localhost:" + port + "/AuthenticateService");
            host.Open();

            var listener = new HttpListener();
            // Mono's WCF listens on every address of the port: the pages share its listener
            listener.Prefixes.Add("http://+:" + port + "/Login/");
            listener.Prefixes.Add("http://+:" + port + "/Logout/");
            listener.Start();
            Console.WriteLine("SSO stand-in on port {0}: /Login, /Logout, /AuthenticateService", port);

            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var response = context.Response;
                var returnUrl = request.QueryString["ReturnUrl"] ?? "/";
                if (request.Url.AbsolutePath.TrimEnd('/').EndsWith("/Logout"))
                {
                    var cookie = request.Cookies[Keys.AUTHENTICATE_COOKIE];
                    service.End(cookie == null ? null : cookie.Value);
                    response.Redirect(returnUrl);
                }
                else if (!string.IsNullOrEmpty(request.QueryString["UserId"]))
                {
                    var user = new User { UserId = request.QueryString["UserId"], LoginIp = request.RemoteEndPoint.Address.ToString(), LoginTime = DateTime.Now };
                    var token = service.Issue(user);
                    // a stale Token in ReturnUrl is replaced, not repeated
                    var url = returnUrl.Split(new[] { '?' }, 2);
                    var query = HttpUtility.ParseQueryString(url.Length > 1 ? url[1] : "");
                    query[Keys.AUTHENTICATE_TOKEN] = token.TokenId;
                    response.Redirect(url[0] + "?" + query);
                }
                else
                {
                    var page = Encoding.UTF8.GetBytes(string.Format(
                        "<html><body><form method='get'><input type='hidden' name='ReturnUrl' value='{0}'/>User id: <input name='UserId'/> <input type='submit' value='Sign in'/></form></body></html>",
                        HttpUtility.HtmlAttributeEncode(returnUrl)));
                    response.ContentType = "text/html; charset=utf-8";
                    response.OutputStream.Write(page, 0, page.Length);
                }
                response.Close();
            }
        }
    }
}

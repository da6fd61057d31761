/*
 * Central names and settings for the authentication cookie, session and token, with server, page
 * and single-sign-on cookie domain and path values read from application settings.
 */
using System.Configuration;

namespace Alvitia.Common
{
    public static class Keys
    {
        public const string AUTHENTICATE_COOKIE = "AuthenticateCookie";
        public const string AUTHENTICATE_SESSION = "AuthenticateSession";
        public const string AUTHENTICATE_TOKEN = "Token";
        /// <summary>
        /// Evaluates to 1800.
        /// </summary>
        public const int AUTHENTICATE_COOKIE_TIMEOUT = 30 * 60;

        /// <summary>
        /// Read once when the class is first used; a missing appSettings key leaves this field
        /// null.
        /// </summary>
        public static readonly string AUTHENTICATE_SERVER = ConfigurationManager.AppSettings["AUTHENTICATE_SERVER"];
        public static readonly string AUTHENTICATE_PAGE = ConfigurationManager.AppSettings["AUTHENTICATE_PAGE"];
        public static readonly string AUTHENTICATE_LOGINOUT_PAGE = ConfigurationManager.AppSettings["AUTHENTICATE_LOGINOUT_PAGE"];

        public static readonly string SSO_COOKIE_DOMAIN = ConfigurationManager.AppSettings["SSO_COOKIE_DOMAIN"];
        public static readonly string SSO_COOKIE_PATH = ConfigurationManager.AppSettings["SSO_COOKIE_PATH"];
    }
}

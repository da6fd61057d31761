/*
 * Writes the authentication cookie to the current HTTP response with the configured domain and
 * path, HttpOnly, and the caller's expiry and value; both methods need an active HttpContext.
 */
using System;
using System.Web;

namespace Alvitia.Common {
    public static class Utility {

        public static void SetCookie(DateTime expires, string value = "") {
            // Starts from the incoming request cookie of that name when present, else a fresh one.
            HttpCookie cookie = HttpContext.Current.Request.Cookies[Keys.AUTHENTICATE_COOKIE] ?? new HttpCookie(Keys.AUTHENTICATE_COOKIE);
            cookie.Domain = Keys.SSO_COOKIE_DOMAIN;
            cookie.Value = value;
            cookie.HttpOnly = true;
            cookie.Path = Keys.SSO_COOKIE_PATH;
            cookie.Expires = expires;

            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        /// <summary>
        /// Same settings applied to a caller-supplied cookie, whose name is kept.
        /// </summary>
        public static void SetCookie(this HttpCookie httpCookie, DateTime expires, string value = "") {
            httpCookie.Domain = Keys.SSO_COOKIE_DOMAIN;
            httpCookie.Value = value;
            httpCookie.HttpOnly = true;
            httpCookie.Path = Keys.SSO_COOKIE_PATH;
            httpCookie.Expires = expires;

            HttpContext.Current.Response.Cookies.Add(httpCookie);
        }
    }
}

/*
 * ASP.NET page base that gates a page on a login token checked by a remote authentication service.
 * A valid token refreshes the token cookie, stores the user in Session, writes a welcome block
 * with a logout link and then runs normal page loading. A missing or rejected token clears the
 * cookie and redirects to the login page with the current URL as ReturnUrl. The static helpers
 * reuse the same token lookup and client.
 */
using System;
using System.Web;
using System.Web.UI;
using Alvitia.Common;
using Alvitia.Web.UI.AuthService;

namespace Alvitia.Web.UI
{
    /// <summary>
    /// 私有Page基类
    /// </summary>
    public class PrivatePage : Page
    {
        /// <summary>
        /// One client instance shared by every page and request.
        /// </summary>
        private static readonly AuthenticateServiceClient authenticateServiceClient = new AuthenticateServiceClient();

        /// <summary>
        /// Holds the logout link on success or the login redirect target otherwise.
        /// </summary>
        private string redirectUrl = string.Empty;

        /// <summary>
        /// 登录令牌
        /// </summary>
        public string Token { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            Token = GetToken();
            //未登录则跳转至登录页面
            if (Token != null && authenticateServiceClient.CheckToken(Token))
            {
                var user = authenticateServiceClient.GetUser(Token);
                // Expiry is pushed forward on each valid load, so the cookie lives
                // AUTHENTICATE_COOKIE_TIMEOUT seconds past the last visit.
                Utility.SetCookie(DateTime.Now.AddSeconds(Keys.AUTHENTICATE_COOKIE_TIMEOUT), Token);
                Session[Keys.AUTHENTICATE_SESSION] = user;
                redirectUrl = Keys.AUTHENTICATE_SERVER + Keys.AUTHENTICATE_LOGINOUT_PAGE + "?ReturnUrl=" +
                              HttpUtility.UrlEncode(Request.Url.Scheme + "://" + Request.Url.Authority + "/Logout.aspx");
                Response.Write(string.Format("Welcome To SSO !<br/>Token Id :{0}<br/>Account Id:{1}<br/>Mobile Phone:{2}<br/>Library Id:{3}<br/>Email:{4}<br/>Id Card:{5}<br/>Reader's Card:{6}<br/>Citizent Card:{7}<br/>Sign Up Date:{8}<br/>Last Login Ip:{9}<br/><a href='{10}'>Logout</a>",
                    HttpUtility.HtmlEncode(Token),
                    HttpUtility.HtmlEncode(user.UserId),
                    HttpUtility.HtmlEncode(user.MobilePhone),
                    HttpUtility.HtmlEncode(user.LibraryId),
                    HttpUtility.HtmlEncode(user.Email),
                    HttpUtility.HtmlEncode(user.IdCard),
                    HttpUtility.HtmlEncode(user.ReaderCard),
                    HttpUtility.HtmlEncode(user.CitizenCard),
                    HttpUtility.HtmlEncode(user.InTime),
                    HttpUtility.HtmlEncode(user.LoginIp),
                    HttpUtility.HtmlAttributeEncode(redirectUrl)));
                // Called only here, so derived Load handlers run only for a valid token.
                base.OnLoad(e);
            }
            else
            {
                // An expiry one day in the past makes the browser drop the token cookie.
                Utility.SetCookie(DateTime.Now.AddDays(-1), "");
                redirectUrl = Keys.AUTHENTICATE_SERVER + Keys.AUTHENTICATE_PAGE + "?ReturnUrl=" +
                              HttpUtility.UrlEncode(Request.Url.ToString());
                // Redirect ends the response, so nothing after it runs.
                Response.Redirect(redirectUrl);
            }
        }

    /// <summary>
    /// 本账号注销
    /// </summary>
    public static void AccountLogout(string returnPage)
    {
      var path = Keys.AUTHENTICATE_SERVER + Keys.AUTHENTICATE_LOGINOUT_PAGE + "?ReturnUrl=" + HttpUtility.UrlEncode(HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/" + returnPage);
      HttpContext.Current.Response.Redirect(path);
    }

    /// <summary>
    /// 判断用户是否已登录
    /// </summary>
    public static bool IsLogin()
    {
      // Same check and cookie/session refresh as OnLoad, without output or redirect.
      var token = GetToken();
      if (token != null && authenticateServiceClient.CheckToken(token))
      {
        var user = authenticateServiceClient.GetUser(token);
        Utility.SetCookie(DateTime.Now.AddSeconds(Keys.AUTHENTICATE_COOKIE_TIMEOUT), token);
        HttpContext.Current.Session[Keys.AUTHENTICATE_SESSION] = user;
        return true;
      }
      return false;
    }

    /// <summary>
    /// 从Cookie或Url上获取Token
    /// </summary>
    private static string GetToken()
    {
      // The cookie takes precedence over any token passed in the request.
      if (HttpContext.Current.Request.Cookies[Keys.AUTHENTICATE_COOKIE] != null)
      {
        return HttpContext.Current.Request.Cookies[Keys.AUTHENTICATE_COOKIE].Value;
      }
      // Params also covers query string and form values, so a token passed on the URL is picked
      // up.
      if (HttpContext.Current.Request.Params[Keys.AUTHENTICATE_TOKEN] != null)
      {
        return HttpContext.Current.Request.Params[Keys.AUTHENTICATE_TOKEN] ?? string.Empty;
      }
      // Null means no token; callers treat it as not logged in.
      return null;
    }
  }
}

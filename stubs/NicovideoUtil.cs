// Stands in for the NicovideoUtil library, which no registry here serves: only the members Form1 calls,
// written from those calls and the video site's answers. It talks to the site for real.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace NicovideoUtil
{
    public static class Nicovideo
    {
        /// <summary>
        /// The session: the login puts the site's user_session cookie here, a watch page its nicohistory cookie.
        /// </summary>
        public static CookieContainer LoginCookie = new CookieContainer();

        public static void LoginToNicovideo(string mail, string password)
        {
            var login = (HttpWebRequest)WebRequest.Create("https://secure.nicovideo.jp/secure/login?site=niconico");
            login.Method = "POST";
            login.ContentType = "application/x-www-form-urlencoded";
            login.CookieContainer = LoginCookie;
            login.AllowAutoRedirect = false;
            byte[] body = Encoding.ASCII.GetBytes("mail=" + Uri.EscapeDataString(mail) + "&password=" + Uri.EscapeDataString(password));
            using (Stream s = login.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            login.GetResponse().Close();
        }

        /// <summary>
        /// Visits the video's watch page, so that its nicohistory cookie, which the video server asks
        /// for, joins the session; the WebClient sends the session's cookies.
        /// </summary>
        public static WebClient GetWebClientForFlv(string videoId)
        {
            Get("http://www.nicovideo.jp/watch/" + videoId);
            return new SessionWebClient();
        }

        internal static string Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = LoginCookie;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private class SessionWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = (HttpWebRequest)base.GetWebRequest(address);
                request.CookieContainer = LoginCookie;
                return request;
            }
        }
    }

    public class FlvInfo
    {
        /// <summary>
        /// The video's address on the video server; null when getflv gives none (no session, deleted video).
        /// </summary>
        public string FlvUrl { get; private set; }

        public static FlvInfo Create(string videoId)
        {
            string answer = Nicovideo.Get("http://flapi.nicovideo.jp/api/getflv/" + videoId);
            var url = answer.Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                .FirstOrDefault(pair => pair[0] == "url" && pair.Length == 2);
            return new FlvInfo { FlvUrl = url == null ? null : Uri.UnescapeDataString(url[1]) };
        }
    }
}

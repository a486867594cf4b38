// Stand-in for the video site (www, secure, ext, flapi and smile-com00.nicovideo.jp, tn-skr2.smilevideo.jp)
// and the song wiki (www5.atwiki.jp), which can't be reached here: an HTTP proxy on 127.0.0.1 that answers
// those hosts itself, computing each answer from the files in data/. https comes as CONNECT and is answered
// with TLS under data/secure.pfx, which stubs/cert makes and trusts.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace StandIn
{
    public class NicoStandIn
    {
        /// <summary>Videos a tag search page holds: small, so that the data spans two pages.</summary>
        private const int PageSize = 3;

        private readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        private readonly TcpListener listener;
        private readonly X509Certificate2 certificate;
        private readonly string[] account;
        private readonly List<string[]> videos;
        private readonly List<string[]> mylists;
        private readonly HashSet<string> sessions = new HashSet<string>();

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Starts answering on 127.0.0.1:port (0: a free port) on a thread of its own.
        /// </summary>
        public NicoStandIn(int port)
        {
            certificate = new X509Certificate2(Path.Combine(data, "secure.pfx"), "");
            account = Rows("account.txt")[0];
            videos = Rows("videos.txt");
            mylists = Rows("mylists.txt");
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }) { IsBackground = true }.Start();
        }

        static void Main(string[] args)
        {
            var standIn = new NicoStandIn(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("stand-in for the video site and the song wiki on 127.0.0.1:" + standIn.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private List<string[]> Rows(string file)
        {
            return File.ReadAllLines(Path.Combine(data, file)).Where(l => l != "").Select(l => l.Split('\t')).ToList();
        }

        private class Request
        {
            public string Method;
            public string Target;
            public string Cookie = "";
            public string Body = "";
        }

        private class Reply
        {
            public int Status = 200;
            public string Headers = "Content-Type: text/plain; charset=utf-8\r\n";
            public byte[] Body = new byte[0];
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    Request request = Read(stream);
                    Uri url;
                    if (request.Method == "CONNECT")
                    {
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                        var tls = new SslStream(stream);
                        tls.AuthenticateAsServer(certificate);
                        stream = tls;
                        string host = request.Target.Split(':')[0];
                        request = Read(stream);
                        url = new Uri("https://" + host + request.Target);
                    }
                    else
                    {
                        url = new Uri(request.Target);
                    }
                    Reply reply = Answer(url, request) ?? new Reply { Status = 404 };
                    // Every reply closes the connection, so each connection carries one request,
                    // and after CONNECT only one request inside the tunnel.
                    string head = "HTTP/1.1 " + reply.Status + " " + (HttpStatusCode)reply.Status + "\r\n" + reply.Headers
                        + "Content-Length: " + reply.Body.Length + "\r\nConnection: close\r\n\r\n";
                    Write(stream, Encoding.ASCII.GetBytes(head));
                    Write(stream, reply.Body);
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private static Request Read(Stream stream)
        {
            string[] start = ReadLine(stream).Split(' ');
            var request = new Request { Method = start[0], Target = start[1] };
            int length = 0;
            for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
            {
                string[] header = line.Split(new[] { ':' }, 2);
                string name = header[0].Trim().ToLowerInvariant();
                // Only Content-Length sets the body length, so a chunked request body is not read,
                // though an HTTP/1.1 server accepts one.
                if (name == "content-length") length = int.Parse(header[1]);
                // With more than one Cookie header only the last one is kept, while a server
                // normally sees all of them.
                if (name == "cookie") request.Cookie = header[1];
            }
            var body = new byte[length];
            for (int read = 0; read < length; )
            {
                read += stream.Read(body, read, length - read);
            }
            request.Body = Encoding.UTF8.GetString(body);
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) throw new EndOfStreamException();
                if (b != '\r') line.Add((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private Reply Answer(Uri url, Request request)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(url.Query);
            Dictionary<string, string> cookies = request.Cookie.Split(';').Select(c => c.Split(new[] { '=' }, 2))
                .Where(c => c.Length == 2).GroupBy(c => c[0].Trim()).ToDictionary(c => c.Key, c => c.Last()[1].Trim());
            string session;
            cookies.TryGetValue("user_session", out session);
            bool loggedIn;
            lock (sessions) loggedIn = session != null && sessions.Contains(session);
            string path = url.AbsolutePath;

            switch (url.Host)
            {
                case "secure.nicovideo.jp":
                    if (path == "/secure/login") return Login(HttpUtility.ParseQueryString(request.Body));
                    if (path == "/secure/logout")
                    {
                        lock (sessions) sessions.Remove(session ?? "");
                        return Text("logged out");
                    }
                    break;
                case "www.nicovideo.jp":
                    if (path == "/api/mylist/list") return Mylist(query["group_id"], loggedIn);
                    if (path.StartsWith("/watch/")) return Watch(Video(path.Substring(7)), loggedIn);
                    break;
                case "ext.nicovideo.jp":
                    if (path.StartsWith("/api/search/tag/"))
                        return TagSearch(Uri.UnescapeDataString(path.Substring(16)), int.Parse(query["page"] ?? "1"));
                    break;
                case "flapi.nicovideo.jp":
                    if (path.StartsWith("/api/getflv/")) return GetFlv(Video(path.Substring(12)), loggedIn);
                    break;
                case "smile-com00.nicovideo.jp":
                    string[] video = VideoNumbered((query["v"] ?? "").Split('.')[0]);
                    string history;
                    if (video == null || !cookies.TryGetValue("nicohistory", out history) || history != video[0])
                        return new Reply { Status = 403 };
                    return Bytes(Path.Combine(data, "video", video[0]), "video/x-flv");
                case "tn-skr2.smilevideo.jp":
                    video = VideoNumbered(query["i"]);
                    return video == null ? null : Bytes(Path.Combine(data, "thumb", video[0] + ".jpg"), "image/jpeg");
                case "www5.atwiki.jp":
                    if (path != "/hmiku/") break;
                    if (query["pageid"] != null)
                        return Bytes(Path.Combine(data, "wiki", Path.GetFileName(query["pageid"]) + ".html"), "text/html; charset=utf-8");
                    if (query["cmd"] == "search") return WikiSearch(query["keyword"] ?? "");
                    break;
            }
            return null;
        }

        private Reply Login(NameValueCollection form)
        {
            var reply = new Reply { Status = 302 };
            if (form["mail"] == account[0] && form["password"] == account[1])
            {
                string session = Guid.NewGuid().ToString("N");
                lock (sessions) sessions.Add(session);
                reply.Headers += "Set-Cookie: user_session=" + session + "; domain=.nicovideo.jp; path=/\r\nLocation: http://www.nicovideo.jp/\r\n";
            }
            else
            {
                reply.Headers += "Location: https://secure.nicovideo.jp/secure/login_form?message=cant_login\r\n";
            }
            return reply;
        }

        private Reply Mylist(string groupId, bool loggedIn)
        {
            string[] mylist = mylists.FirstOrDefault(m => m[0] == groupId);
            if (!loggedIn || mylist == null)
            {
                return Json(new { status = "fail", error = loggedIn
                    ? new { code = "NONEXIST", description = "no such mylist" }
                    : new { code = "NOAUTH", description = "login required" } });
            }
            var items = mylist[1].Split(' ').Select(Video).Select((v, i) => new
            {
                item_type = 0,
                item_id = (int.Parse(groupId) * 1000 + i + 1).ToString(),
                item_data = new { video_id = v[0], title = v[1], thumbnail_url = ThumbnailUrl(v) },
            });
            return Json(new { mylistitem = items, status = "ok" });
        }

        private Reply TagSearch(string tag, int page)
        {
            var found = videos.Where(v => v[2].Split(' ').Contains(tag)).ToList();
            var list = found.Skip((page - 1) * PageSize).Take(PageSize)
                .Select(v => new { id = v[0], title = v[1], thumbnail_url = ThumbnailUrl(v) });
            return Json(new { status = "ok", count = found.Count, page, list });
        }

        private Reply GetFlv(string[] video, bool loggedIn)
        {
            if (!loggedIn) return Text("closed=1&done=true");
            if (video == null || !File.Exists(Path.Combine(data, "video", video[0]))) return Text("error=invalid_v1&done=true");
            string url = "http://smile-com00.nicovideo.jp/smile?v=" + Number(video[0]) + ".0";
            return Text("thread_id=" + Number(video[0]) + "&url=" + Uri.EscapeDataString(url) + "&done=true");
        }

        private Reply Watch(string[] video, bool loggedIn)
        {
            if (video == null) return null;
            Reply reply = Html("<title>" + HttpUtility.HtmlEncode(video[1]) + "</title>");
            if (loggedIn) reply.Headers += "Set-Cookie: nicohistory=" + video[0] + "; domain=.nicovideo.jp; path=/\r\n";
            return reply;
        }

        /// <summary>
        /// Links every wiki page whose text holds the keyword, with the keyword in the link as word=.
        /// </summary>
        private Reply WikiSearch(string keyword)
        {
            var links = Directory.GetFiles(Path.Combine(data, "wiki"), "*.html").OrderBy(f => f)
                .Select(f => new { id = Path.GetFileNameWithoutExtension(f), page = File.ReadAllText(f) })
                .Where(p => p.page.Contains(keyword))
                .Select(p => "<li><a href=\"http://www5.atwiki.jp/hmiku/?cmd=word&amp;word=" + HttpUtility.UrlEncode(keyword)
                    + "&amp;pageid=" + p.id + "\">"
                    + Regex.Match(p.page, "<title>初音ミク Wiki - (.*?)</title>").Groups[1].Value + "</a></li>");
            return Html("<ul>" + string.Concat(links) + "</ul>");
        }

        private string[] Video(string id)
        {
            return videos.FirstOrDefault(v => v[0] == id);
        }

        private string[] VideoNumbered(string number)
        {
            return videos.FirstOrDefault(v => Number(v[0]) == number);
        }

        private static string Number(string id)
        {
            return Regex.Match(id, @"\d+").Value;
        }

        private static string ThumbnailUrl(string[] video)
        {
            return "http://tn-skr2.smilevideo.jp/smile?i=" + Number(video[0]);
        }

        private static Reply Text(string text)
        {
            return new Reply { Body = Encoding.UTF8.GetBytes(text) };
        }

        private static Reply Html(string html)
        {
            return new Reply { Headers = "Content-Type: text/html; charset=utf-8\r\n", Body = Encoding.UTF8.GetBytes("<html>" + html + "</html>") };
        }

        private static Reply Json(object value)
        {
            return new Reply { Headers = "Content-Type: application/json; charset=utf-8\r\n", Body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(value)) };
        }

        private static Reply Bytes(string path, string type)
        {
            if (!File.Exists(path)) return null;
            return new Reply { Headers = "Content-Type: " + type + "\r\n", Body = File.ReadAllBytes(path) };
        }
    }
}

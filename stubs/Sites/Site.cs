// Stand-in for the listing websites that the site classes post to, which can't be reached here:
// what the sites share — the account check, a session cookie, form reading in the site's encoding,
// captcha pictures, and the store of photos and listings under new ids.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Sites
{
    public abstract class Site
    {
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Random random = new Random();
        private int lastId = 100;

        protected Site(SiteServer server, Encoding encoding, params string[] hosts)
        {
            Server = server;
            Encoding = encoding;
            Hosts = hosts;
            Listings = new Dictionary<string, Listing>();
            Photos = new Dictionary<string, Photo>();
        }

        public SiteServer Server { get; private set; }

        public Encoding Encoding { get; private set; }

        public string[] Hosts { get; private set; }

        public Dictionary<string, Listing> Listings { get; private set; }

        public Dictionary<string, Photo> Photos { get; private set; }

        /// <summary>
        /// The code of the last captcha picture drawn, as a broker would read it off the picture.
        /// </summary>
        public string LastCode { get; private set; }

        public abstract void Serve(Exchange x);

        protected string NewId()
        {
            return (++lastId).ToString();
        }

        protected bool CheckAccount(string user, string password)
        {
            return user == Server.User && password == Server.Password;
        }

        /// <summary>
        /// The session of the request's cookie, a new one (and its cookie) when it has none.
        /// </summary>
        internal Session GetSession(Exchange x)
        {
            Cookie cookie = x.Request.Cookies["SID"];
            Session session;
            if (cookie == null || !sessions.TryGetValue(cookie.Value, out session))
            {
                session = new Session { Id = Guid.NewGuid().ToString("N") };
                sessions[session.Id] = session;
                x.Response.AppendHeader("Set-Cookie", "SID=" + session.Id + "; path=/");
            }
            return session;
        }

        /// <summary>
        /// Answers with a picture of a new random code, which the session keeps.
        /// </summary>
        protected void WriteCaptcha(Exchange x)
        {
            // each digit drawn as a seven-segment display: its segments a to g, and their corners
            string[] digits = { "abcdef", "bc", "abdeg", "abcdg", "bcfg", "acdfg", "acdefg", "abc", "abcdefg", "abcdfg" };
            Point[] ends = { new Point(0, 0), new Point(8, 0), new Point(8, 9), new Point(8, 18), new Point(0, 18), new Point(0, 9) };
            x.Session.Code = LastCode = random.Next(10000).ToString("0000");
            using (Bitmap bitmap = new Bitmap(64, 24))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(Color.DarkBlue, 2))
            using (MemoryStream png = new MemoryStream())
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < 4; i++)
                {
                    int left = 6 + i * 15, top = 3;
                    foreach (char segment in digits[x.Session.Code[i] - '0'])
                    {
                        int n = "abcdefg".IndexOf(segment);
                        Point from = n == 6 ? ends[5] : ends[n], to = n == 6 ? ends[2] : ends[(n + 1) % 6];
                        graphics.DrawLine(pen, left + from.X, top + from.Y, left + to.X, top + to.Y);
                    }
                }
                bitmap.Save(png, ImageFormat.Png);
                x.Write(png.ToArray(), "image/png");
            }
        }

        /// <summary>
        /// Whether code is the session's captcha; a code is good for one try.
        /// </summary>
        protected static bool CheckCode(Exchange x, string code)
        {
            bool right = x.Session.Code != null && string.Equals(x.Session.Code, code, StringComparison.OrdinalIgnoreCase);
            x.Session.Code = null;
            return right;
        }

        protected Photo AddPhoto(Exchange x, string fileField, string urlFolder)
        {
            Photo photo = new Photo { Id = NewId(), Data = x.Files[fileField] };
            photo.Url = urlFolder + photo.Id + ".jpg";
            Photos[photo.Id] = photo;
            return photo;
        }

        public Listing AddListing(string kind, NameValueCollection fields)
        {
            Listing listing = new Listing { Id = NewId(), Kind = kind, Fields = new NameValueCollection(fields), Photos = new List<Photo>() };
            Listings[listing.Id] = listing;
            return listing;
        }

        /// <summary>
        /// The listings of a kind (all when kind is null), newest first.
        /// </summary>
        protected IEnumerable<Listing> Newest(string kind)
        {
            return Listings.Values.Where(l => kind == null || l.Kind == kind).OrderByDescending(l => int.Parse(l.Id));
        }

        /// <summary>
        /// The stored photo at url.
        /// </summary>
        protected Photo PhotoAt(string url)
        {
            return Photos.Values.First(p => p.Url == url);
        }

        protected static string Row(string label, string content)
        {
            return "<tr><td>" + label + "</td><td>" + content + "</td></tr>";
        }

        protected static string Hidden(string name, string value)
        {
            return "<input type='hidden' name='" + name + "' value='" + value + "'>";
        }

        /// <summary>
        /// A select whose options' values are their texts.
        /// </summary>
        protected static string Select(string name, params string[] texts)
        {
            return "<select name='" + name + "'>" + string.Concat(texts.Select(t => "<option>" + t + "</option>")) + "</select>";
        }

        /// <summary>
        /// Radios valued 1, 2, ..., each followed by its text; the first is checked.
        /// </summary>
        protected static string Radios(string name, params string[] texts)
        {
            return string.Concat(texts.Select((t, i) => "<input type='radio' name='" + name + "' value='" + (i + 1) + "'" + (i == 0 ? " checked" : string.Empty) + ">" + t));
        }

        /// <summary>
        /// Checkboxes valued 1, 2, ..., each followed by its text.
        /// </summary>
        protected static string Boxes(string name, params string[] texts)
        {
            return string.Concat(texts.Select((t, i) => "<input type='checkbox' name='" + name + "' value='" + (i + 1) + "'>" + t));
        }

        protected static string Json(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }

    public class Session
    {
        public string Id { get; set; }

        public bool LoggedIn { get; set; }

        /// <summary>
        /// The code of the captcha picture last drawn for the session.
        /// </summary>
        public string Code { get; set; }
    }

    public class Listing
    {
        public string Id { get; set; }

        public string Kind { get; set; }

        public NameValueCollection Fields { get; set; }

        public List<Photo> Photos { get; set; }

        public int Refreshed { get; set; }
    }

    public class Photo
    {
        public string Id { get; set; }

        public string Url { get; set; }

        public string Title { get; set; }

        public bool Main { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>
    /// One request and its answer: query, posted fields and files read in the site's encoding.
    /// </summary>
    public class Exchange
    {
        private readonly Site site;

        public Exchange(HttpListenerContext context, Site site)
        {
            this.site = site;
            Request = context.Request;
            Response = context.Response;
            Query = HttpUtility.ParseQueryString(Request.Url.Query, Encoding.UTF8);
            Form = new NameValueCollection();
            Files = new Dictionary<string, byte[]>();
            if (Request.HasEntityBody)
            {
                MemoryStream body = new MemoryStream();
                Request.InputStream.CopyTo(body);
                ReadForm(body.ToArray(), Request.ContentType ?? string.Empty);
            }
            Session = site.GetSession(this);
        }

        public HttpListenerRequest Request { get; private set; }

        public HttpListenerResponse Response { get; private set; }

        public Session Session { get; private set; }

        public string Path
        {
            get { return Request.Url.AbsolutePath; }
        }

        public NameValueCollection Query { get; private set; }

        public NameValueCollection Form { get; private set; }

        public Dictionary<string, byte[]> Files { get; private set; }

        public void Write(string text)
        {
            Write(site.Encoding.GetBytes(text), "text/html; charset=" + site.Encoding.WebName);
        }

        public void Write(byte[] data, string contentType)
        {
            Response.ContentType = contentType;
            Response.ContentLength64 = data.Length;
            Response.OutputStream.Write(data, 0, data.Length);
        }

        private void ReadForm(byte[] body, string contentType)
        {
            Match boundary = Regex.Match(contentType, "boundary=(.+)");
            if (!boundary.Success)
            {
                Form = HttpUtility.ParseQueryString(Encoding.ASCII.GetString(body), site.Encoding);
                return;
            }
            // Latin-1 keeps every byte as one character, so file parts come back unchanged.
            Encoding bytes = Encoding.GetEncoding(28591);
            foreach (string part in bytes.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int headEnd = part.IndexOf("\r\n\r\n");
                Match name = Regex.Match(part, "name=\"([^\"]*)\"");
                if (headEnd < 0 || !name.Success)
                {
                    continue;
                }
                string content = part.Substring(headEnd + 4, part.Length - headEnd - 6);
                if (Regex.IsMatch(part.Substring(0, headEnd), "filename=\""))
                {
                    Files[name.Groups[1].Value] = bytes.GetBytes(content);
                }
                else
                {
                    Form.Add(name.Groups[1].Value, site.Encoding.GetString(bytes.GetBytes(content)));
                }
            }
        }
    }
}

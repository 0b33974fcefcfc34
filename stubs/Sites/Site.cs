// Stand-in for the listing websites that the site classes post to, which can't be reached here:
// what the sites share — the account check, a session cookie, form reading in the site's encoding,
// and the store of photos and listings under new ids.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Sites
{
    public abstract class Site
    {
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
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
                session = new Session();
                string id = Guid.NewGuid().ToString("N");
                sessions[id] = session;
                x.Response.AppendHeader("Set-Cookie", "SID=" + id + "; path=/");
            }
            return session;
        }

        protected Photo AddPhoto(Exchange x, string fileField, string urlFolder)
        {
            Photo photo = new Photo { Id = NewId(), Data = x.Files[fileField] };
            photo.Url = urlFolder + photo.Id + ".jpg";
            Photos[photo.Id] = photo;
            return photo;
        }

        protected Listing AddListing(string kind, NameValueCollection fields)
        {
            Listing listing = new Listing { Id = NewId(), Kind = kind, Fields = new NameValueCollection(fields), Photos = new List<Photo>() };
            Listings[listing.Id] = listing;
            return listing;
        }

        protected static string Json(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }

    public class Session
    {
        public bool LoggedIn { get; set; }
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

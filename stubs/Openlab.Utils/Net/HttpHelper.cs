// Stand-in for the maker's Openlab.Utils library, which can't be had here: the web client that
// the site classes browse through, with one cookie store and the site's page encoding. Requests go
// through the system's proxy setting.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Openlab.Utils.Net
{
    public class HttpHelper
    {
        private readonly CookieContainer cookies = new CookieContainer();

        public HttpHelper(Encoding encoding)
        {
            Encoding = encoding;
            BrowseModel = new BrowseModel();
            Url = string.Empty;
        }

        /// <summary>
        /// The encoding that pages are read and forms are sent in.
        /// </summary>
        public Encoding Encoding { get; private set; }

        public BrowseModel BrowseModel { get; private set; }

        /// <summary>
        /// The address of the last response, after redirects.
        /// </summary>
        public string Url { get; private set; }

        public string DownloadString(string url)
        {
            return DownloadString(url, null);
        }

        public string DownloadString(string url, string referer)
        {
            return Send(url, referer, null, null, null);
        }

        /// <summary>
        /// Downloads url into html; location is the address the request ended at.
        /// </summary>
        public void DownloadString(string url, string referer, Dictionary<string, string> headers, ref string html, ref string location)
        {
            html = Send(url, referer, headers, null, null);
            location = Url;
        }

        /// <summary>
        /// Posts body with the content type; the reply is read in the site's encoding, an empty
        /// string when the site can't be reached.
        /// </summary>
        protected string Send(string url, string referer, Dictionary<string, string> headers, string contentType, byte[] body)
        {
            try
            {
                using (StreamReader reader = new StreamReader(GetResponse(url, referer, headers, contentType, body).GetResponseStream(), Encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("HttpHelper:" + url, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Posts the fields and, when fileField is given, the file as multipart/form-data.
        /// </summary>
        public string PostMultipart(string url, string referer, IEnumerable<KeyValuePair<string, string>> fields, Dictionary<string, string> headers,
            string fileField, string fileName, byte[] file, string fileContentType)
        {
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            using (MemoryStream body = new MemoryStream())
            {
                foreach (KeyValuePair<string, string> field in fields)
                {
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
                }
                if (fileField != null)
                {
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName
                        + "\"\r\nContent-Type: " + fileContentType + "\r\n\r\n");
                    body.Write(file, 0, file.Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + boundary + "--\r\n");
                return Send(url, referer, headers, "multipart/form-data; boundary=" + boundary, body.ToArray());
            }
        }

        private void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The picture at url, or null when it can't be had.
        /// </summary>
        public Image GetImage(string url, string referer, Dictionary<string, string> headers)
        {
            try
            {
                MemoryStream data = new MemoryStream();
                using (Stream stream = GetResponse(url, referer, headers, null, null).GetResponseStream())
                {
                    stream.CopyTo(data);
                }
                data.Position = 0;
                return Image.FromStream(data);
            }
            catch (Exception ex)
            {
                LogManager.Error("HttpHelper.GetImage:" + url, ex);
                return null;
            }
        }

        private HttpWebResponse GetResponse(string url, string referer, Dictionary<string, string> headers, string contentType, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            request.KeepAlive = BrowseModel.KeepAlive;
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)";
            if (!string.IsNullOrEmpty(referer))
            {
                request.Referer = referer;
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (header.Key == "User-Agent")
                    {
                        request.UserAgent = header.Value;
                    }
                    else if (header.Key == "Accept")
                    {
                        request.Accept = header.Value;
                    }
                    else
                    {
                        request.Headers[header.Key] = header.Value;
                    }
                }
            }
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            BrowseModel.Response = response;
            Url = response.ResponseUri.ToString();
            return response;
        }

        /// <summary>
        /// The cookies of a Set-Cookie header, several joined by commas, for host.
        /// </summary>
        public CookieCollection GetCookiesFromReponseHeadEx(string setCookie, string host)
        {
            CookieCollection result = new CookieCollection();
            if (string.IsNullOrEmpty(setCookie))
            {
                return result;
            }
            foreach (string item in Regex.Split(setCookie, @",(?=\s*[^;,=\s]+=)"))
            {
                string pair = item.Split(';')[0];
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    result.Add(new Cookie(pair.Substring(0, equals).Trim(), pair.Substring(equals + 1).Trim(), "/", host));
                }
            }
            return result;
        }

        public Cookie FindCookie(string url, string name)
        {
            return cookies.GetCookies(new Uri(url))[name];
        }

        public void SetCookie(Cookie cookie)
        {
            cookies.Add(cookie);
        }

        public void SetCookie(string path, string domain, string name, string value)
        {
            SetCookie(new Cookie(name, value, path, domain));
        }
    }
}

/*
 * Adds to HttpHelper two ways of submitting a HousePostWebPage's fields: URL-encoded in the site's
 * encoding, or as multipart form data. Each returns the response page through html.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

using Openlab.Utils.Net;

namespace HouseClient
{
    /// <summary>
    /// 提交表单页面的网页客户端
    /// </summary>
    public class HousePostHelper : HttpHelper
    {
        public HousePostHelper(Encoding encoding)
            : base(encoding)
        {
        }

        public void PostForm(string url, HousePostWebPage page, ref string html)
        {
            PostForm(url, null, page, null, ref html);
        }

        /// <summary>
        /// 以网站编码按 application/x-www-form-urlencoded 提交
        /// </summary>
        public void PostForm(string url, string referer, HousePostWebPage page, Dictionary<string, string> headers, ref string html)
        {
            // Each name and value is percent-encoded in the site encoding, so Chinese text becomes
            // escaped bytes of that encoding and the joined body is plain ASCII. Field order and
            // repeated names follow PostFields.
            string body = string.Join("&", page.PostFields.Select(f => HttpUtility.UrlEncode(f.Key, Encoding) + "=" + HttpUtility.UrlEncode(f.Value, Encoding)));
            html = Send(url, referer, headers, "application/x-www-form-urlencoded", Encoding.ASCII.GetBytes(body));
        }

        /// <summary>
        /// 按 multipart/form-data 提交
        /// </summary>
        public void UploadImages(string url, string referer, HousePostWebPage page, Dictionary<string, string> headers, ref string html)
        {
            html = PostMultipart(url, referer, page.PostFields, headers, null, null, null, null);
        }
    }
}

/*
 * Holds process-wide state for the posting classes, namely the agent whose details go into
 * listings. It also has text helpers that pull values out of page scripts and query strings.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

using HouseCommon.Model;

namespace HouseClient
{
    public static class HouseGlobal
    {
        /// <summary>
        /// 当前经纪人，发布时填入联系人
        /// </summary>
        public static UserInfo CurrentUser = new UserInfo();

        public static DateTime SrvDateTime
        {
            get { return DateTime.Now; }
        }
    }

    public class HouseHelper
    {
        public static readonly HouseHelper Instance = new HouseHelper();

        /// <summary>
        /// 页面脚本中赋给 name 的引号内的值，如 name="v"，没有时为 defaultValue
        /// </summary>
        public string GetValueByParamName(string text, string name, string defaultValue)
        {
            // The opening quote is captured and \1 requires the same kind of quote to close it;
            // the lazy group stops at the first such quote and cannot span lines. For name 'id',
            // the text id = '7' gives 7.
            Match match = Regex.Match(text ?? string.Empty, Regex.Escape(name) + @"\s*=\s*(['""])(.*?)\1");
            return match.Success ? match.Groups[2].Value : defaultValue;
        }

        /// <summary>
        /// 网址中的参数值，没有时为空
        /// </summary>
        public string GetUrlParamByName(string url, string name)
        {
            // Only the part after the first '?' is parsed, and values come back URL-decoded; a URL
            // with no '?' or without the parameter gives an empty string.
            int query = url.IndexOf('?');
            return HttpUtility.ParseQueryString(query < 0 ? string.Empty : url.Substring(query + 1))[name] ?? string.Empty;
        }
    }
}

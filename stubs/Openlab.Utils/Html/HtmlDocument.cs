// Stand-in for the maker's Openlab.Utils library, which can't be had here: a parsed page, the
// parsing handed on to HtmlAgilityPack.
using System.Collections.Generic;
using System.Linq;
using Agility = HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    public class HtmlDocument
    {
        private readonly Agility.HtmlDocument document = new Agility.HtmlDocument();

        public static HtmlDocument Create(string html)
        {
            HtmlDocument result = new HtmlDocument();
            result.document.LoadHtml(html ?? string.Empty);
            return result;
        }

        public HtmlElement GetElementById(string id)
        {
            return GetElementsByTagName("*").FirstOrDefault(e => e.Id == id);
        }

        public List<HtmlElement> GetElementsByTagName(string tagName)
        {
            return HtmlElement.Elements(document.DocumentNode, tagName);
        }
    }
}

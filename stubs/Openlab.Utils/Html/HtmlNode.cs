// Stand-in for the maker's Openlab.Utils library, which can't be had here: the small DOM that the
// site classes read, with the parsing handed on to HtmlAgilityPack. Only the members they call.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Agility = HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    /// <summary>
    /// A node of a parsed page. Each parsed node has one wrapper, so elements compare by reference.
    /// </summary>
    public class HtmlNode
    {
        private static readonly ConditionalWeakTable<Agility.HtmlNode, HtmlNode> wrappers = new ConditionalWeakTable<Agility.HtmlNode, HtmlNode>();

        internal readonly Agility.HtmlNode Node;

        internal HtmlNode(Agility.HtmlNode node)
        {
            Node = node;
        }

        internal static HtmlNode Wrap(Agility.HtmlNode node)
        {
            if (node == null)
            {
                return null;
            }
            return wrappers.GetValue(node, n => n.NodeType == Agility.HtmlNodeType.Element ? new HtmlElement(n) : new HtmlNode(n));
        }

        /// <summary>
        /// The text of the node and its descendants, entities decoded.
        /// </summary>
        public string NodeText
        {
            get { return Agility.HtmlEntity.DeEntitize(Node.InnerText); }
        }

        public HtmlNode NextSibling
        {
            get { return Wrap(Node.NextSibling); }
        }

        public HtmlElement Parent
        {
            get { return Wrap(Node.ParentNode) as HtmlElement; }
        }
    }

    public class HtmlElement : HtmlNode
    {
        internal HtmlElement(Agility.HtmlNode node)
            : base(node)
        {
        }

        public string TagName
        {
            get { return Node.Name; }
        }

        public string Text
        {
            get { return NodeText; }
        }

        /// <summary>
        /// The outer HTML of the element.
        /// </summary>
        public string HTML
        {
            get { return Node.OuterHtml; }
        }

        public string Id
        {
            get { return GetAttributeString("id", string.Empty); }
        }

        public string CssClass
        {
            get { return GetAttributeString("class", string.Empty); }
        }

        /// <summary>
        /// The child nodes; a node added here is moved into this element in the page.
        /// </summary>
        public Collection<HtmlNode> Nodes
        {
            get { return new NodeCollection(this); }
        }

        public string GetAttributeString(string name, string defaultValue)
        {
            Agility.HtmlAttribute attribute = Node.Attributes[name];
            return attribute == null ? defaultValue : Agility.HtmlEntity.DeEntitize(attribute.Value);
        }

        /// <summary>
        /// The descendant elements with the tag name, in document order; "*" gives them all.
        /// </summary>
        public List<HtmlElement> GetElementsByTagName(string tagName)
        {
            return Elements(Node, tagName);
        }

        internal static List<HtmlElement> Elements(Agility.HtmlNode node, string tagName)
        {
            IEnumerable<Agility.HtmlNode> nodes = tagName == "*" ? node.Descendants() : node.Descendants(tagName.ToLower());
            return nodes.Where(n => n.NodeType == Agility.HtmlNodeType.Element).Select(n => (HtmlElement)Wrap(n)).ToList();
        }

        private class NodeCollection : Collection<HtmlNode>
        {
            private readonly HtmlElement owner;

            public NodeCollection(HtmlElement owner)
                : base(owner.Node.ChildNodes.Select(Wrap).ToList())
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, HtmlNode item)
            {
                base.InsertItem(index, item);
                if (item.Node.ParentNode != null)
                {
                    item.Node.Remove();
                }
                owner.Node.AppendChild(item.Node);
            }
        }
    }
}

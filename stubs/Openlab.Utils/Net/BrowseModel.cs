// Stand-in for the maker's Openlab.Utils library, which can't be had here: the state of the web
// client's last exchange.
using System.Net;

namespace Openlab.Utils.Net
{
    public class BrowseModel
    {
        /// <summary>
        /// The last response; its body has been read, its headers and address stay readable.
        /// </summary>
        public HttpWebResponse Response { get; set; }

        /// <summary>
        /// Whether requests ask to keep the connection open.
        /// </summary>
        public bool KeepAlive { get; set; }
    }
}

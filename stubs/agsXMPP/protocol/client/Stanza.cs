/*
 * Stands in for the agsXMPP library: the addressing attributes that message, presence and iq
 * stanzas share, and their error child. JIDs are kept as strings.
 */
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.client
{
    public abstract class Stanza : Element
    {
        protected Stanza(string tag)
        {
            TagName = tag;
            Namespace = Uri.CLIENT;
        }

        public string To
        {
            get { return GetAttribute("to"); }
            set { SetAttribute("to", value); }
        }

        public string From
        {
            get { return GetAttribute("from"); }
            set { SetAttribute("from", value); }
        }

        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        public string Type
        {
            get { return GetAttribute("type"); }
            set { SetAttribute("type", value); }
        }

        /// <summary>
        /// The &lt;error/&gt; child, or null.
        /// </summary>
        public Error Error
        {
            get { return SelectSingleElement(typeof(Error)) as Error; }
        }
    }
}

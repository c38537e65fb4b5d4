/*
 * Stands in for the agsXMPP library: reads an XMPP stream from a socket as it arrives. The stream
 * header is reported once, each top-level element when its end tag has been read, and the
 * stream's end. Every element, children included, is made by the element factory. A parser
 * serves one stream: after a stream restart the connection starts a new one on the same socket.
 */
using System.IO;
using System.Xml;
using agsXMPP.Factory;
using agsXMPP.Xml.Dom;

namespace agsXMPP.Xml
{
    public delegate void StreamHandler(object sender, Node e);

    public class StreamParser
    {
        private readonly Stream _stream;
        private volatile bool _stopped;

        public StreamParser(Stream stream)
        {
            _stream = stream;
        }

        public event StreamHandler OnStreamStart;
        public event StreamHandler OnStreamElement;
        public event StreamHandler OnStreamEnd;

        /// <summary>
        /// Makes Parse return after the element being reported, leaving the rest of the socket
        /// unread.
        /// </summary>
        public void Stop()
        {
            _stopped = true;
        }

        /// <summary>
        /// Reads until the stream ends, the socket closes or Stop is called.
        /// </summary>
        public void Parse()
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                CloseInput = false,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            };
            using (var reader = XmlReader.Create(_stream, settings))
            {
                Element current = null;
                while (!_stopped && reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            var empty = reader.IsEmptyElement;
                            var e = ReadElement(reader);
                            if (reader.Depth == 0)
                            {
                                Raise(OnStreamStart, e);
                                if (empty)
                                    Raise(OnStreamEnd, e);
                            }
                            else if (current != null)
                            {
                                current.AddChild(e);
                                if (!empty)
                                    current = e;
                            }
                            else if (empty)
                                Raise(OnStreamElement, e);
                            else
                                current = e;
                            break;

                        case XmlNodeType.EndElement:
                            if (current == null)
                            {
                                Raise(OnStreamEnd, null);
                                return;
                            }
                            var done = current;
                            current = done.Parent;
                            if (done.Value != null && done.Value.Trim().Length == 0 && done.HasChildElements)
                                done.Value = null;
                            if (current == null)
                                Raise(OnStreamElement, done);
                            break;

                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            if (current != null)
                                current.Value += reader.Value;
                            break;
                    }
                }
            }
        }

        private static Element ReadElement(XmlReader reader)
        {
            var e = ElementFactory.GetElement(reader.LocalName, reader.NamespaceURI);
            while (reader.MoveToNextAttribute())
            {
                if (reader.Prefix == "xmlns" || reader.LocalName == "xmlns")
                    continue;
                e.SetAttribute(reader.Prefix.Length > 0 ? reader.Prefix + ":" + reader.LocalName : reader.LocalName, reader.Value);
            }
            reader.MoveToElement();
            return e;
        }

        private void Raise(StreamHandler handler, Node e)
        {
            if (handler != null)
                handler(this, e);
        }
    }
}

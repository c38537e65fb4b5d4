/*
 * Stands in for the agsXMPP library: the table that maps a tag name and namespace to the class
 * the stream parser creates for it. Callers may add or replace entries.
 */
using System;
using System.Collections.Generic;
using agsXMPP.Xml.Dom;

namespace agsXMPP.Factory
{
    public static class ElementFactory
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        static ElementFactory()
        {
            AddElementType("message", Uri.CLIENT, typeof(protocol.client.Message));
            AddElementType("presence", Uri.CLIENT, typeof(protocol.client.Presence));
            AddElementType("iq", Uri.CLIENT, typeof(protocol.client.IQ));
            AddElementType("error", Uri.CLIENT, typeof(protocol.client.Error));
            AddElementType("features", Uri.STREAM, typeof(protocol.stream.Features));
        }

        /// <summary>
        /// Registers the class for a tag in a namespace; a later call for the same pair wins.
        /// </summary>
        public static void AddElementType(string tag, string ns, Type t)
        {
            lock (_types)
                _types[ns + " " + tag] = t;
        }

        /// <summary>
        /// Creates the registered class, or a plain Element, with the given name and namespace.
        /// </summary>
        public static Element GetElement(string tag, string ns)
        {
            Type t;
            lock (_types)
                _types.TryGetValue(ns + " " + tag, out t);

            var e = t != null ? (Element)Activator.CreateInstance(t) : new Element();
            e.TagName = tag;
            e.Namespace = ns;
            return e;
        }
    }
}

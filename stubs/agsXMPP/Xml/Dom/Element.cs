/*
 * Stands in for the agsXMPP library: an XML element with a tag name, a namespace, attributes,
 * text and child elements. Children are looked up among the direct children only, by name or by
 * class (a subclass matches). ToString gives the XML text, writing xmlns where the namespace
 * differs from the parent's.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace agsXMPP.Xml.Dom
{
    public class Element : Node
    {
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();
        private readonly List<Element> _children = new List<Element>();

        public Element()
        {
        }

        public Element(string tag, string text, string ns)
        {
            TagName = tag;
            Value = text;
            Namespace = ns;
        }

        public string TagName { get; set; }

        public string Namespace { get; set; }

        /// <summary>
        /// The text content.
        /// </summary>
        public string Value { get; set; }

        public IEnumerable<Element> ChildElements
        {
            get { return _children.ToArray(); }
        }

        internal bool HasChildElements
        {
            get { return _children.Count > 0; }
        }

        #region Attributes
        public string GetAttribute(string name)
        {
            foreach (var a in _attributes)
                if (a.Key == name)
                    return a.Value;
            return null;
        }

        public int GetAttributeInt(string name)
        {
            int v;
            return int.TryParse(GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        public long GetAttributeLong(string name)
        {
            long v;
            return long.TryParse(GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        /// <summary>
        /// True for "true" or "1", as XML schema booleans are written.
        /// </summary>
        public bool GetAttributeBool(string name)
        {
            var v = GetAttribute(name);
            return v == "true" || v == "1";
        }

        /// <summary>
        /// Sets or replaces the attribute; null removes it.
        /// </summary>
        public void SetAttribute(string name, string value)
        {
            var i = _attributes.FindIndex(a => a.Key == name);
            if (value == null)
            {
                if (i >= 0)
                    _attributes.RemoveAt(i);
            }
            else if (i >= 0)
                _attributes[i] = new KeyValuePair<string, string>(name, value);
            else
                _attributes.Add(new KeyValuePair<string, string>(name, value));
        }

        public void SetAttribute(string name, int value)
        {
            SetAttribute(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetAttribute(string name, long value)
        {
            SetAttribute(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetAttribute(string name, bool value)
        {
            SetAttribute(name, value ? "true" : "false");
        }
        #endregion

        #region Children
        public void AddChild(Node e)
        {
            var element = (Element)e;
            element.Parent = this;
            _children.Add(element);
        }

        /// <summary>
        /// Adds a child with the given text beside any children already present.
        /// </summary>
        public void SetTag(string tag, string text, string ns)
        {
            AddChild(new Element(tag, text, ns));
        }

        /// <summary>
        /// The text of the first child with this name, or null.
        /// </summary>
        public string GetTag(string tag)
        {
            var e = SelectSingleElement(tag);
            return e != null ? e.Value : null;
        }

        public bool HasTag(string tag)
        {
            return SelectSingleElement(tag) != null;
        }

        public bool HasTag(Type t)
        {
            return SelectSingleElement(t) != null;
        }

        /// <summary>
        /// Removes the first child of this class or a subclass of it.
        /// </summary>
        public void RemoveTag(Type t)
        {
            var e = SelectSingleElement(t);
            if (e != null)
            {
                _children.Remove(e);
                e.Parent = null;
            }
        }

        public Element SelectSingleElement(string tag)
        {
            return _children.FirstOrDefault(c => c.TagName == tag);
        }

        public Element SelectSingleElement(string tag, string ns)
        {
            return _children.FirstOrDefault(c => c.TagName == tag && c.Namespace == ns);
        }

        public Element SelectSingleElement(Type t)
        {
            return _children.FirstOrDefault(t.IsInstanceOfType);
        }

        public IEnumerable<Element> SelectElements(string tag)
        {
            return _children.Where(c => c.TagName == tag).ToArray();
        }

        /// <summary>
        /// Replaces the text of the first child with this name, adding the child when missing;
        /// null removes it. Used by the stanza properties that hold a single child.
        /// </summary>
        protected void SetChildText(string tag, string text)
        {
            var e = SelectSingleElement(tag);
            if (e != null && text == null)
                _children.Remove(e);
            else if (e != null)
                e.Value = text;
            else if (text != null)
                SetTag(tag, text, Namespace);
        }
        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb, null);
            return sb.ToString();
        }

        private void Write(StringBuilder sb, string parentNs)
        {
            sb.Append('<').Append(TagName);
            if (!string.IsNullOrEmpty(Namespace) && Namespace != parentNs)
                sb.Append(" xmlns=\"").Append(Escape(Namespace)).Append('"');
            foreach (var a in _attributes)
                sb.Append(' ').Append(a.Key).Append("=\"").Append(Escape(a.Value)).Append('"');

            if (string.IsNullOrEmpty(Value) && _children.Count == 0)
            {
                sb.Append("/>");
                return;
            }

            sb.Append('>');
            if (Value != null)
                sb.Append(Escape(Value));
            foreach (var c in _children)
                c.Write(sb, Namespace ?? parentNs);
            sb.Append("</").Append(TagName).Append('>');
        }

        private static string Escape(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}

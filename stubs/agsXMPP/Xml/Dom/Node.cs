/*
 * Stands in for the agsXMPP library: the base of every node of a parsed or built XML tree.
 */
namespace agsXMPP.Xml.Dom
{
    public abstract class Node
    {
        /// <summary>
        /// The element that holds this node, or null for a top-level node.
        /// </summary>
        public Element Parent { get; internal set; }
    }
}

// Stand-in for the XML code generator's runtime library (Altova.Xml), which cannot be had here.
// It holds only what the generated GramaticaPointcuts.po binding uses: a wrapper around a DOM
// node, with its child elements and attributes, and a list of child elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Altova.Xml
{
    /// <summary>
    /// Wraps one element or attribute of a loaded document.
    /// </summary>
    public class NodeWrapper
    {
        public XmlNode Node { get; private set; }

        /// <summary>
        /// Text of a simple element, or an attribute's value.
        /// </summary>
        public string Value
        {
            get { return Node.InnerText.Trim(); }
        }

        internal void Wrap(XmlNode node)
        {
            Node = node;
        }

        /// <summary>
        /// The child elements with that local name.
        /// </summary>
        protected ElementList<T> Elements<T>(string name) where T : NodeWrapper, new()
        {
            ElementList<T> list = new ElementList<T>();
            foreach (XmlNode child in Node.ChildNodes)
                if (child.NodeType == XmlNodeType.Element && child.LocalName == name)
                    list.Add(Create<T>(child));
            return list;
        }

        /// <summary>
        /// The unqualified attribute with that name, or null when the element lacks it.
        /// </summary>
        protected NodeWrapper Attribute(string name)
        {
            XmlAttribute attribute = Node.Attributes[name];
            return attribute == null ? null : Create<NodeWrapper>(attribute);
        }

        public static T Create<T>(XmlNode node) where T : NodeWrapper, new()
        {
            T wrapper = new T();
            wrapper.Wrap(node);
            return wrapper;
        }
    }

    /// <summary>
    /// A simple element holding an int.
    /// </summary>
    public class IntNode : NodeWrapper
    {
        public new int Value
        {
            get { return int.Parse(base.Value); }
        }
    }

    /// <summary>
    /// The child elements of one name, in document order.
    /// </summary>
    public class ElementList<T> : IEnumerable where T : NodeWrapper
    {
        private List<T> items = new List<T>();

        internal void Add(T item)
        {
            items.Add(item);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public T First
        {
            get { return items.Count == 0 ? null : items[0]; }
        }

        public T At(int index)
        {
            return items[index];
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}

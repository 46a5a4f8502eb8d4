/*
 * A set of strings stored as item children of a set element, one item per string with the string
 * as its text. _elements maps each string to its element, and the indexer hands out OptionSetItem
 * wrappers that present one string's membership as a bool. Add and Remove keep the XML and
 * _elements in step. They then raise Changed on the matching wrapper, if one was ever requested,
 * and on the set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace ACPlus
{
    public sealed class OptionSet : Option, IEnumerable<string>
    {
        private XmlElement _base;
        private Dictionary<string, XmlElement> _elements = new Dictionary<string, XmlElement>();
        /// <summary>
        /// Wrappers are cached per string, including strings not in the set, so the same object and
        /// its Changed handlers come back each time.
        /// </summary>
        private Dictionary<string, OptionSetItem> _itemOptions = new Dictionary<string,OptionSetItem>();

        internal OptionSet(XmlElement element)
        {
            _base = element;
            foreach (XmlNode node in _base.SelectNodes("item"))
            {
                // Two items with the same text throw.
                _elements.Add(node.InnerText, node as XmlElement);
            }
        }

        internal OptionSet(string name, XmlElement parent)
        {
            _base = parent.OwnerDocument.CreateElement("set");
            _base.Attributes.Append(parent.OwnerDocument.CreateAttribute("name"));
            _base.Attributes["name"].Value = name;
            parent.AppendChild(_base);
        }

        public bool Contains(string item)
        {
            return _elements.ContainsKey(item);
        }

        public void Add(string item)
        {
            // Adding a string that is already present throws; OptionSetItem.Value checks first, so
            // it never reaches this.
            if (_elements.ContainsKey(item))
            {
                throw new ArgumentException("The set already contains the item '" + item + "'");
            }

            XmlElement element = _base.OwnerDocument.CreateElement("item");
            _base.AppendChild(element);
            element.InnerText = item;
            _elements.Add(item, element);

            if (_itemOptions.ContainsKey(item))
            {
                _itemOptions[item].OnChanged();
            }

            OnChanged();
        }

        /// <summary>
        /// Removing an absent string throws, so callers test Contains first or use
        /// OptionSetItem.Value.
        /// </summary>
        public void Remove(string item)
        {
            if (!_elements.ContainsKey(item))
            {
                throw new ArgumentException("The set does not contain the item '" + item + "'");
            }

            _base.RemoveChild(_elements[item]);
            _elements.Remove(item);

            if (_itemOptions.ContainsKey(item))
            {
                _itemOptions[item].OnChanged();
            }

            OnChanged();
        }

        /// <summary>
        /// Never throws, even for a string not in the set; Value on that wrapper then reads false.
        /// </summary>
        public OptionSetItem this[string item]
        {
            get 
            {
                if (!_itemOptions.ContainsKey(item))
                {
                    _itemOptions.Add(item, new OptionSetItem(item, this));
                }

                return _itemOptions[item];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _elements.Keys.GetEnumerator();
        }

        public IEnumerator<string> GetEnumerator()
        {
            // Yields the item strings in dictionary order.
            return _elements.Keys.GetEnumerator();
        }

        /// <summary>
        /// Follows the same attribute rules as OptionGroup.Description.
        /// </summary>
        public override string Description
        {
            get
            {
                if (_base.Attributes["description"] == null)
                {
                    return string.Empty;
                }

                return _base.Attributes["description"].Value;
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (_base.Attributes["description"] == null)
                    {
                        return;
                    }

                    _base.RemoveAttribute("description");
                }
                else
                {
                    if (_base.Attributes["description"] == null)
                    {
                        _base.Attributes.Append(_base.OwnerDocument.CreateAttribute("description"));
                    }

                    _base.Attributes["description"].Value = value;
                }
            }
        }
    }
}

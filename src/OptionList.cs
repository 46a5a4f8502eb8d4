/*
 * A typed list of Option<T> values keyed by index. It is stored as a list element whose type
 * attribute holds the full name of T and whose option children each carry an index attribute. The
 * dictionary mirrors those children, and Add and Remove change both, then raise Added or Removed
 * followed by Changed. OptionGroup.GenerateOptionsFromXml reads the type attribute back to rebuild
 * this class with the same T.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ACPlus
{
    public sealed class OptionList<T> : Option, IEnumerable<Option<T>>
    {
        private string _name;
        private string _type;
        private XmlElement _base;
        private Dictionary<string, Option<T>> _options = new Dictionary<string,Option<T>>();

        internal OptionList(XmlElement element)
        {
            _base = element;
            _name = _base.Attributes["name"].Value;
            // Both attributes are required here; a missing one throws.
            _type = _base.Attributes["type"].Value;

            foreach (XmlNode node in _base.SelectNodes("option"))
            {
                // A repeated index among the children throws.
                _options.Add(node.Attributes["index"].Value, new Option<T>(node as XmlElement));
            }
        }

        internal OptionList(string name, XmlElement parent)
        {
            _name = name;
            // FullName carries no assembly name, so on reload Type.GetType finds T only in this
            // assembly or mscorlib.
            _type = typeof(T).FullName;

            _base = parent.OwnerDocument.CreateElement("list");
            _base.Attributes.Append(parent.OwnerDocument.CreateAttribute("name"));
            _base.Attributes["name"].Value = _name;
            _base.Attributes.Append(parent.OwnerDocument.CreateAttribute("type"));
            _base.Attributes["type"].Value = _type;

            parent.AppendChild(_base);
        }

        /// <summary>
        /// A repeated index throws instead of returning the existing option, unlike
        /// OptionGroup.Add.
        /// </summary>
        public Option<T> Add(string index, T value)
        {
            if (_options.ContainsKey(index))
            {
                throw new ArgumentException("List already contains an option with index '" + index + "'.");
            }

            // Passes the "?"-prefixed index, the same convention OptionGroup uses to write an
            // index attribute in place of a name.
            Option<T> newOption = new Option<T>("?" + index, _base);
            newOption.Value = value;
            _options.Add(index, newOption);

            // Exceptions from Added handlers are swallowed and Changed is still raised.
            try
            {
                if (Added != null)
                {
                    Added(this, new OptionEventArgs(newOption));
                }
            }
            catch (Exception)
            {
            }

            OnChanged();
            return newOption;
        }

        public void Remove(string index)
        {
            if (!_options.ContainsKey(index))
            {
                throw new ArgumentException("List does not contain an option with index '" + index + "'.");
            }

            Option<T> removed = _options[index];
            _options.Remove(index);
            // Finds the child element by its index attribute, whatever its element name.
            // XPathLiteral keeps an index like "Drudge's Pet" a valid XPath string.
            _base.RemoveChild(_base.SelectSingleNode("*[@index=" + XPathLiteral(index) + "]"));

            try
            {
                if (Removed != null)
                {
                    Removed(this, new OptionEventArgs(removed));
                }
            }
            catch (Exception)
            {
            }

            OnChanged();
        }

        public bool Contains(string index)
        {
            return _options.ContainsKey(index);
        }

        public Option<T> this[string index]
        {
            get
            {
                if (!_options.ContainsKey(index))
                {
                    throw new ArgumentException("List does not contain an option with index '" + index + "'.");
                }

                return _options[index];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _options.Values.GetEnumerator();
        }

        public IEnumerator<Option<T>> GetEnumerator()
        {
            // Options come in dictionary order, not in XML order.
            return _options.Values.GetEnumerator();
        }

        /// <summary>
        /// A live view of the indexes; changing the list while enumerating it throws.
        /// </summary>
        public Dictionary<string, Option<T>>.KeyCollection Keys
        {
            get
            {
                return _options.Keys;
            }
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

        public event EventHandler<OptionEventArgs> Added;
        public event EventHandler<OptionEventArgs> Removed;
    }
}

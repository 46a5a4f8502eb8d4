/*
 * A list of option groups keyed by index, stored as a list element with no type attribute whose
 * group children each carry an index attribute. The _options dictionary mirrors those children.
 * Add and Remove change both, then raise Added or Removed followed by Changed. Each group's
 * IndexChanged is subscribed, so renaming a group through its Index property re-keys it here.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ACPlus
{
    public sealed class OptionGroupList : Option, IEnumerable<OptionGroup>
    {
        private string _name;
        private XmlElement _base;
        private Dictionary<string, OptionGroup> _options = new Dictionary<string, OptionGroup>();

        /// <summary>
        /// Rebuilds the list from a loaded element, which must have a name attribute.
        /// </summary>
        internal OptionGroupList(XmlElement element)
        {
            _base = element;
            _name = _base.Attributes["name"].Value;

            // Every group child must have an index attribute; a missing one or a repeated index
            // throws.
            foreach (XmlNode node in _base.SelectNodes("group"))
            {
                _options.Add(node.Attributes["index"].Value, new OptionGroup(node as XmlElement));
                _options[node.Attributes["index"].Value].IndexChanged += group_IndexChanged;
            }
        }

        /// <summary>
        /// A renamed group is filed again under its new index.
        /// </summary>
        private void group_IndexChanged(object sender, EventArgs e)
        {
            OptionGroup group = sender as OptionGroup;
            // The keys are copied first because removing from a dictionary while enumerating its
            // Keys throws. Renaming a group from "A" to "B" removes the "A" entry and adds "B".
            foreach (string index in new List<string>(_options.Keys))
                if (_options[index] == group)
                    _options.Remove(index);
            _options.Add(group.Index, group);
        }

        internal OptionGroupList(string name, XmlElement parent)
        {
            _name = name;

            _base = parent.OwnerDocument.CreateElement("list");
            _base.Attributes.Append(parent.OwnerDocument.CreateAttribute("name"));
            _base.Attributes["name"].Value = _name;

            parent.AppendChild(_base);
        }

        /// <summary>
        /// A repeated index throws here instead of returning the existing group, unlike
        /// OptionGroup.AddGroup.
        /// </summary>
        public OptionGroup Add(string index)
        {
            if (_options.ContainsKey(index))
            {
                throw new ArgumentException("List already contains a group with the index '" + index + "'.");
            }

            // The "?" prefix makes the new element carry an index attribute instead of a name.
            OptionGroup newOption = new OptionGroup("?" + index, _base);
            _options.Add(index, newOption);
            newOption.IndexChanged += group_IndexChanged;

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

            OptionGroup removed = _options[index];
            _options.Remove(index);
            // The dictionary entry is removed either way, but the element is detached only if it
            // is still a direct child of this list's element.
            if (removed.Base != null && removed.Base.ParentNode == _base)
            {
                _base.RemoveChild(removed.Base);
            }

            // Exceptions from Removed handlers are swallowed and Changed is still raised.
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

        public OptionGroup this[string index]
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

        /// <summary>
        /// Groups come in dictionary order, not in XML document order.
        /// </summary>
        public IEnumerator<OptionGroup> GetEnumerator()
        {
            return _options.Values.GetEnumerator();
        }

        /// <summary>
        /// A live view of the indexes: it reflects later adds and removes, and changing the list
        /// while enumerating it throws.
        /// </summary>
        public Dictionary<string, OptionGroup>.KeyCollection Keys
        {
            get
            {
                return _options.Keys;
            }
        }

        /// <summary>
        /// Follows the same attribute rules as OptionGroup.Description: null or empty removes the
        /// attribute, and an absent one reads as empty.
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

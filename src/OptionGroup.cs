/*
 * A named group of options backed by one XML element whose child elements are the stored options.
 * Each child kind maps to a wrapper: group to OptionGroup, option to Option<T>, a list with a type
 * to OptionList<T>, a list without one to OptionGroupList, and set to OptionSet. The Add methods
 * create the wrapper and its element together, so the dictionary and the XML stay in step, and
 * then raise Added followed by Changed. Index applies only to groups held by an OptionGroupList.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;

namespace ACPlus
{
    public class OptionGroup : Option
    {
        private XmlElement _base;
        /// <summary>
        /// Keyed by each child's name attribute; all child kinds share one key space.
        /// </summary>
        protected Dictionary<string, Option> _options = new Dictionary<string,Option>();

        protected internal OptionGroup() { }

        internal OptionGroup(XmlElement element)
        {
            _base = element;
            GenerateOptionsFromXml();
        }

        /// <summary>
        /// Builds wrappers for the direct children of Base. Each child must have a name attribute:
        /// a missing attribute, or a name used twice even across kinds, throws.
        /// </summary>
        protected internal void GenerateOptionsFromXml()
        {
            foreach (XmlNode node in _base.SelectNodes("group"))
            {
                _options.Add(node.Attributes["name"].Value, new OptionGroup(node as XmlElement));
            }

            foreach (XmlNode node in _base.SelectNodes("option"))
            {
                // T comes from the type attribute via Type.GetType, which without an assembly name
                // searches only this assembly and mscorlib, and an unresolved name throws. The
                // option is built by the non-public constructor that takes the node.
                _options.Add(node.Attributes["name"].Value, Activator.CreateInstance(typeof(Option<>).MakeGenericType(Type.GetType(node.Attributes["type"].Value)), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { node }, CultureInfo.CurrentCulture) as Option);
            }

            foreach (XmlNode node in _base.SelectNodes("list[@type]"))
            {
                _options.Add(node.Attributes["name"].Value, Activator.CreateInstance(typeof(OptionList<>).MakeGenericType(Type.GetType(node.Attributes["type"].Value)), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { node }, CultureInfo.CurrentCulture) as Option);
            }

            foreach (XmlNode node in _base.SelectNodes("list[not(@type)]"))
            {
                _options.Add(node.Attributes["name"].Value, new OptionGroupList(node as XmlElement));
            }

            foreach (XmlNode node in _base.SelectNodes("set"))
            {
                _options.Add(node.Attributes["name"].Value, new OptionSet(node as XmlElement));
            }
        }

        /// <summary>
        /// Creates and appends a new group element. A name starting with "?" marks a list item:
        /// "?Drudge" writes index="Drudge" instead of a name attribute, which is how
        /// OptionGroupList.Add creates its groups.
        /// </summary>
        internal OptionGroup(string name, XmlElement parent)
        {
            _base = parent.OwnerDocument.CreateElement("group");

            if (name.StartsWith("?", StringComparison.InvariantCulture))
            {
                _base.Attributes.Append(parent.OwnerDocument.CreateAttribute("index"));
                _base.Attributes["index"].Value = name.Remove(0, 1);
            }
            else
            {
                _base.Attributes.Append(parent.OwnerDocument.CreateAttribute("name"));
                _base.Attributes["name"].Value = name;
            }

            parent.AppendChild(_base);
        }

        public bool Contains(string name)
        {
            return _options.ContainsKey(name);
        }

        /// <summary>
        /// When the name is taken, returns the existing option, ignores value and raises no event,
        /// so Add("Volume", 9) on an existing Volume leaves its value alone. If that name holds
        /// another kind or another T, the as-cast returns null.
        /// </summary>
        public Option<T> Add<T>(string name, T value)
        {
            if (!_options.ContainsKey(name))
            {
                _options.Add(name, new Option<T>(name, _base));
                (_options[name] as Option<T>).Value = value;
                OnAdded(_options[name]);
            }

            return (_options[name] as Option<T>);
        }

        public OptionGroup AddGroup(string name)
        {
            if (!_options.ContainsKey(name))
            {
                _options.Add(name, new OptionGroup(name, _base));
                OnAdded(_options[name]);
            }

            return (_options[name] as OptionGroup);
        }

        public OptionGroupList AddGroupList(string name)
        {
            if (!_options.ContainsKey(name))
            {
                _options.Add(name, new OptionGroupList(name, _base));
                OnAdded(_options[name]);
            }

            return (_options[name] as OptionGroupList);
        }

        public OptionList<T> AddList<T>(string name)
        {
            if (!_options.ContainsKey(name))
            {
                _options.Add(name, new OptionList<T>(name, _base));
                OnAdded(_options[name]);
            }

            return (_options[name] as OptionList<T>);
        }

        public OptionSet AddSet(string name)
        {
            if (!_options.ContainsKey(name))
            {
                _options.Add(name, new OptionSet(name, _base));
                OnAdded(_options[name]);
            }

            return (_options[name] as OptionSet);
        }

        /// <summary>
        /// Unknown names throw ArgumentException rather than returning null.
        /// </summary>
        public Option this[string name]
        {
            get
            {
                if (_options.ContainsKey(name))
                {
                    return _options[name];
                }

                throw new ArgumentException("Option '" + name + "' does not exist.");
            }
        }

        /// <summary>
        /// Added handlers are called as one multicast delegate, so a throwing handler stops the
        /// later ones and its exception is swallowed. Changed is raised even if Added failed, and
        /// Option.OnChanged calls its handlers one at a time.
        /// </summary>
        protected internal void OnAdded(Option added)
        {
            try
            {
                if (Added != null)
                {
                    Added(this, new OptionEventArgs(added));
                }
            }
            catch (Exception)
            {
            }

            OnChanged();
        }

        protected internal void OnRemoved(Option removed)
        {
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

        /// <summary>
        /// Set by OptionFile once it has loaded or created its root element.
        /// </summary>
        protected internal XmlElement Base
        {
            get
            {
                return _base;
            }
            set
            {
                _base = value;
            }
        }

        /// <summary>
        /// Stored as a description attribute. Null or empty removes it, and an absent attribute
        /// reads as an empty string, so both read back as empty.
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

        /// <summary>
        /// Raised after Index changes; OptionGroupList uses it to file the group under its new key.
        /// </summary>
        public event EventHandler IndexChanged;

        public string Index
        {
            get
            {
                if (_base.Attributes["index"] != null)
                {
                    return _base.Attributes["index"].Value;
                }

                return null;
            }

            set
            {
                if (_base.Attributes["index"] == null)
                {
                    throw new InvalidOperationException("Option is not in an indexed list.");
                }

                if (_base.Attributes["index"].Value.Equals(value))
                {
                    return;
                }

                // The check looks at sibling group elements in the XML, so any group in the same
                // list with that index blocks the change. XPathLiteral keeps values that contain
                // apostrophes valid.
                if (_base.ParentNode.SelectSingleNode("group[@index=" + XPathLiteral(value) + "]") != null)
                {
                    throw new DuplicateNameException();
                }

                _base.Attributes["index"].Value = value;

                if (IndexChanged != null)
                {
                    IndexChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}

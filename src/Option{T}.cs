using System;
using System.Xml;
using System.ComponentModel;

namespace ACPlus
{
    /// <summary>
    /// One typed value kept as the text of an "option" element, converted with T's TypeConverter in
    /// invariant culture.
    /// </summary>
    public sealed class Option<T> : Option
    {
        private XmlElement _parent;
        private XmlElement _option;
        private TypeConverter _tc = TypeDescriptor.GetConverter(typeof(T));

        internal Option(XmlElement element)
        {
            _parent = element.ParentNode as XmlElement;
            _option = element;
        }

        internal Option(string name, XmlElement parent)
        {
            _parent = parent;
            _option = _parent.OwnerDocument.CreateElement("option");

            // A leading "?" marks a list entry: "?3" writes index="3" and no name or type. Named
            // options record T's full name so the loader can rebuild Option<T>.
            if (name.StartsWith("?", StringComparison.InvariantCulture))
            {
                _option.Attributes.Append(_parent.OwnerDocument.CreateAttribute("index"));
                _option.Attributes["index"].Value = name.Remove(0, 1);
            }
            else
            {
                _option.Attributes.Append(_parent.OwnerDocument.CreateAttribute("name"));
                _option.Attributes["name"].Value = name;
                _option.Attributes.Append(_parent.OwnerDocument.CreateAttribute("type"));
                _option.Attributes["type"].Value = typeof(T).FullName;
            }

            _parent.AppendChild(_option);
            // Starting from default(T)'s text makes the first read convert cleanly.
            _option.InnerText = _tc.ConvertToInvariantString(default(T));
        }

        public T Value
        {
            get
            {
                try
                {
                    // Text that fails to convert reads as default(T).
                    return (T)_tc.ConvertFromInvariantString(_option.InnerText);
                }
                catch (Exception)
                {
                    return default(T);
                }
            }

            set
            {
                try
                {
                    string str = _tc.ConvertToInvariantString(value);
                    // Equality is judged on the converted text, so an equal value raises no
                    // Changed. A value that fails to convert leaves the text unchanged.
                    if (_option.InnerText.Equals(str, StringComparison.InvariantCulture))
                    {
                        return;
                    }

                    _option.InnerText = str;
                    OnChanged();

                }
                catch (Exception)
                {
                }
            }
        }

        public static implicit operator T(Option<T> value)
        {
            return value.Value;
        }

        public override string Description
        {
            get
            {
                if (_option.Attributes["description"] == null)
                {
                    return string.Empty;
                }

                return _option.Attributes["description"].Value;
            }

            set
            {
                // Null or empty removes the attribute, and the getter then returns an empty
                // string.
                if (string.IsNullOrEmpty(value))
                {
                    if (_option.Attributes["description"] == null)
                    {
                        return;
                    }

                    _option.RemoveAttribute("description");
                }
                else
                {
                    if (_option.Attributes["description"] == null)
                    {
                        _option.Attributes.Append(_option.OwnerDocument.CreateAttribute("description"));
                    }

                    _option.Attributes["description"].Value = value;
                }
            }
        }

        public event EventHandler IndexChanged;

        public string Index
        {
            get
            {
                if (_option.Attributes["index"] != null)
                {
                    return _option.Attributes["index"].Value;
                }

                return null;
            }

            set
            {
                // Named options carry no index attribute, so Index is null for them and setting it
                // throws.
                if (_option.Attributes["index"] == null)
                {
                    throw new InvalidOperationException("Option is not in an indexed list.");
                }

                if (_option.Attributes["index"].Value.Equals(value))
                {
                    return;
                }

                // If another entry under the same parent already uses the new index, this throws
                // before anything changes.
                if (_option.ParentNode.SelectSingleNode("option[@index=" + XPathLiteral(value) + "]") != null)
                {
                    throw new DuplicateNameException();
                }

                _option.Attributes["index"].Value = value;

                if (IndexChanged != null)
                {
                    IndexChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}

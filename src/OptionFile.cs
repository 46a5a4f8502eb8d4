/*
 * An OptionGroup rooted at the top element of an XML file, which must carry a scope attribute
 * equal to the one given. A missing file, a wrong scope or any load error leaves a fresh, empty
 * options element. Save writes the whole document back to the same path.
 */
using System;
using System.IO;
using System.Xml;

namespace ACPlus
{
    public sealed class OptionFile : OptionGroup
    {
        private string _filename;
        private XmlDocument _doc = new XmlDocument();

        public OptionFile(string scope, string filename) : base()
        {
            _filename = filename;

            if (File.Exists(filename))
            {
                try
                {
                    _doc.Load(filename);
                    // Base must be set before GenerateOptionsFromXml runs, because that method
                    // reads the children of this element.
                    Base = _doc.DocumentElement;
                    // A root with no scope attribute also throws here and takes the same path as a
                    // wrong scope.
                    if (Base.Attributes["scope"].Value != scope)
                    {
                        throw new OperationCanceledException("Options file has incorrect scope.");
                    }

                    GenerateOptionsFromXml();
                }
                catch (Exception)
                {
                    // Any load failure renames the file to ".old" and starts empty, dropping the
                    // options read before the failure. If the rename fails, the old file stays and
                    // is overwritten on Save.
                    _options.Clear();
                    try
                    {
                        File.Move(filename, filename + ".old");
                    }
                    catch (Exception)
                    {
                    }

                    _doc = new XmlDocument();
                    Base = _doc.CreateElement("options");
                    Base.Attributes.Append(_doc.CreateAttribute("scope"));
                    Base.Attributes["scope"].Value = scope;
                    _doc.AppendChild(Base);
                }
            }
            else
            {
                _doc = new XmlDocument();
                Base = _doc.CreateElement("options");
                Base.Attributes.Append(_doc.CreateAttribute("scope"));
                Base.Attributes["scope"].Value = scope;
                _doc.AppendChild(Base);
            }
        }

        /// <summary>
        /// Changes made through the groups, lists and sets in this tree exist only in the
        /// XmlDocument until Save is called.
        /// </summary>
        public void Save()
        {
            _doc.Save(_filename);
        }
    }
}

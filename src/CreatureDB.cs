/*
 * Stores a weakness name per creature name in an XML file under the user's application data
 * folder, loaded once at construction and written back in full at Shutdown. GetVuln and SetVuln
 * look up a creature child of the root element by its name attribute; SetVuln edits only the
 * in-memory document, so changes persist only through Shutdown.
 */
using System;
using System.IO;
using System.Xml;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace ACPlus
{
    [FriendlyName("Creature Database")]
    public class CreatureDB:PluginComponent
    {
        private XmlDocument xmlCreatureDoc = new XmlDocument();
        /// <summary>
        /// Field initializers run before the constructor body, so the path is ready when the file
        /// check runs.
        /// </summary>
        private String filename = Path.Combine(String.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "\\ACPlus"), "Creatures.xml");

        public CreatureDB()
        {
            // No external entities or DTDs are resolved while loading. With no file there is no
            // database: every weakness reads "Unknown" and nothing is stored or saved.
            xmlCreatureDoc.XmlResolver = null;
            if (File.Exists(filename))
                xmlCreatureDoc.Load(filename);
            else
                xmlCreatureDoc = null;
        }

        internal override void Shutdown()
        {
            if (xmlCreatureDoc != null)
                xmlCreatureDoc.Save(filename);
        }

        internal String GetVuln(String name)
        {
            if (xmlCreatureDoc == null) return "Unknown";
            // XPath 1.0 string literals have no escape, so a name containing an apostrophe is
            // split into a concat call. Example: Kid's Toy becomes concat('Kid', "'", 's Toy').
            String xPathQuery = "creature[@name=" + (name.Contains("'") ? ("concat('" + name.Replace("'", "', \"'\", '") + "')") : ("'" + name + "'")) + "]";
            XmlNode node = xmlCreatureDoc.DocumentElement.SelectSingleNode(xPathQuery);
            // A missing creature and a creature without a vuln attribute both read as Unknown.
            if (node == null) return "Unknown";
            if (node.Attributes["vuln"] == null) return "Unknown";
            return node.Attributes["vuln"].Value;
        }

        internal void SetVuln(String creature, String vuln)
        {
            // Without a loaded file, updates are dropped.
            if (xmlCreatureDoc == null) return;

            XmlNode node = 
                xmlCreatureDoc.DocumentElement.
                SelectSingleNode("creature[@name=" 
                + (creature.Contains("'") ? ("concat('" + creature.Replace("'", "', \"'\", '") + "')")
                : ("'" + creature + "'")) + "]");
            // An unknown creature gets a new element appended at the end of the root, carrying
            // both attributes.
            if (node == null)
            {
                node = xmlCreatureDoc.CreateElement("creature");
                xmlCreatureDoc.DocumentElement.AppendChild(node);
                XmlAttribute nameAttr = xmlCreatureDoc.CreateAttribute("name");
                nameAttr.Value = creature;
                node.Attributes.Append(nameAttr);
                XmlAttribute vulnAttr = xmlCreatureDoc.CreateAttribute("vuln");
                vulnAttr.Value = vuln;
                node.Attributes.Append(vulnAttr);
            }
            else
            {
                // An existing element without the attribute gets one before the value is set; an
                // existing value is overwritten.
                if (node.Attributes["vuln"] == null)
                    node.Attributes.Append(xmlCreatureDoc.CreateAttribute("vuln"));
                node.Attributes["vuln"].Value = vuln; 
            }
        }
    }
}

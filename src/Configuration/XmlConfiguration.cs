/*
 * Saves a TreeConfiguration as an XML file and reads it back. Save writes a Configuration element
 * holding nested Node elements. Each Node holds Key children whose values are turned into strings
 * by the TypeConverter of their runtime type, with the type name and assembly recorded next to
 * each value. Load validates the file against a schema taken from the assembly's resources, finds
 * the first Node under Configuration and rebuilds the tree through LoadNode, converting each key
 * back with the converter of the recorded type. Numbers and dates go through a culture chosen per
 * node, where a node's own culture attribute overrides the one it inherits.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Reflection;
using System.Globalization;

namespace BrilaZo.Configuration
{
	public class XmlConfiguration : TreeConfiguration
    {
        /// <summary>
        /// Written as the default namespace on the root element, and the namespace under which the
        /// embedded schema is registered for validation.
        /// </summary>
        private const string BRILAZO_SCHEMA_NAMESPACE = "urn:xmlns:brilazo-com:configuration";
        private const string ROOT_ELEMENT_NAME = "Configuration";
        private const string NODE_ELEMENT_NAME = "Node";
        private const string KEY_ELEMENT_NAME = "Key";
        private const string TYPE_ATTRIBUTE = "type";
        private const string NAME_ATTRIBUTE = "name";
        private const string CULTURE_ATTRIBUTE = "culture";
        private const string VALUE_ATTRIBUTE = "value";

        private string m_filename;

        /// <summary>
        /// Construct an XML configuration
        /// </summary>
        /// <param name="filename">Path to the configuration file</param>
        /// <param name="configurationName">Name of configuration</param>
        public XmlConfiguration (string filename, string configurationName) : base (configurationName)
        {
            m_filename = filename;
            // The root node starts with the current culture's name, so Save writes it as the
            // culture attribute unless it is changed; the invariant culture has an empty name, in
            // which case no attribute is written and CultureInfo.CurrentCulture is used for
            // conversions.
            Culture = CultureInfo.CurrentCulture.Name;
        }

        /// <summary>
        /// Gets or sets the path to the configuration file
        /// </summary>
        public string Filename
        {
            get { return m_filename; }
            set { m_filename = value; }
        }

        public override bool Load()
        {
            XmlTextReader xtr = null;
            XmlValidatingReader xvr = null;            
            XmlReader xsdRdr = null;
            try
            {
                // A missing file is reported as false rather than as an exception, and the tree is
                // left unchanged.
                if (!File.Exists(m_filename))
                    return false;
                xtr = new XmlTextReader (m_filename);
                // With null resolvers the readers do not fetch external resources named in the
                // file; the schema comes only from the embedded resource added below.
                xtr.XmlResolver = null;
                xvr = new XmlValidatingReader (xtr);
                xvr.XmlResolver = null;
                xsdRdr = new XmlTextReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("TreeConfiguration.TreeConfiguration.xsd"));                
                xvr.Schemas.Add(BRILAZO_SCHEMA_NAMESPACE, xsdRdr);
                xvr.ValidationType = ValidationType.Schema;
                xvr.ValidationEventHandler += new ValidationEventHandler(ValidationCallback);
                // Building the XPathDocument reads the whole file through the validating reader,
                // so schema validation happens at this point.
                XPathDocument doc = new XPathDocument(xvr);
                XPathNavigator nav = doc.CreateNavigator();
                bool retVal = false;
                nav.MoveToRoot();
                // Loading merges into the existing tree: nodes and keys already present stay, and
                // keys found in the file overwrite those with the same name.
                if (nav.MoveToFirstChild())
                {
                    // Find "Configuration" element (root element)
                    while(nav.NodeType != XPathNodeType.Element || nav.Name != ROOT_ELEMENT_NAME)
                        if(!nav.MoveToNext())
                            return false;
                    // Only the first Node element under Configuration is read, and it is loaded
                    // into the existing root node; its name attribute is not used.
                    if(nav.MoveToFirstChild())
                    {
                        // Find root node
                        while(nav.NodeType != XPathNodeType.Element || nav.Name != NODE_ELEMENT_NAME)
                            if(!nav.MoveToNext())
                                return false;
                        // Hook up temporary assembly load event handler
                        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnTypeConverterResolveAssembly);
                        // A culture attribute on the root Node replaces the root's culture;
                        // without one, the culture set by the constructor or by the caller stays.
                        string culture = nav.GetAttribute(CULTURE_ATTRIBUTE, String.Empty);
                        if(culture.Length > 0)
                            m_rootNode.Culture = culture;
                        CultureInfo cultureInfo = m_rootNode.Culture.Length > 0 ? new CultureInfo(m_rootNode.Culture) : CultureInfo.CurrentCulture;
                        retVal = LoadNode(m_rootNode, nav, cultureInfo);
                    }
                }
                // retVal stays false when Configuration has no child at all; LoadNode itself
                // returns true on every path.
                return retVal;
            }
            catch (XmlException)
            {
                return false;
            }
            catch (XPathException)
            {
                return false;
            }
            finally
            {
                // Unhook temporary assembly load event handler
                // (here, so that it is unhooked also when a culture name or a converter throws)
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(OnTypeConverterResolveAssembly);
                if (xtr != null)
                    xtr.Close();
                if (xvr != null)
                    xvr.Close();
                if (xsdRdr != null)
                    xsdRdr.Close();
            }
        }

        /// <summary>
        /// Called by the runtime when an assembly load fails while this handler is hooked during
        /// Load; it returns an already loaded assembly whose simple name equals the requested name
        /// exactly, or null to let the load fail as usual.
        /// </summary>
        private Assembly OnTypeConverterResolveAssembly(object sender, ResolveEventArgs args)
        {
            AppDomain currentDomain = (AppDomain)sender;
            foreach (Assembly asm in currentDomain.GetAssemblies())
            {
                if(asm.GetName().Name == args.Name)
                    return asm;
            }
            return null;
        }

        public override bool Save()
        {
            FileStream fs = null;
            StreamWriter sw = null;
            XmlTextWriter tw = null;
            try
            {
                // When the file exists, the combined mode value is used to open it; otherwise its
                // directory is created first.
                FileInfo cfgFile = new FileInfo (m_filename);
                // Construct the file mode to open in
                // CreateNew throws an exception if file already exists
                // Truncate sets the length to zero. This has to be amalgamated with the other mode flags for the file.
                FileMode fileMode = FileMode.CreateNew;
                // FileMode.CreateNew is 1 and Truncate is 5, so the OR gives 5, which is Truncate:
                // an existing file is opened and emptied, while a missing one is created through
                // CreateNew.
                if(cfgFile.Exists)
                    fileMode |= FileMode.Truncate;
                else
                    // Create all directories that don't exist
                    Directory.CreateDirectory(Path.GetDirectoryName(cfgFile.FullName));

                // FileShare.Read lets other readers open the file while it is being written.
                fs = cfgFile.Open (fileMode, FileAccess.ReadWrite, FileShare.Read);
                sw = new StreamWriter(fs, Encoding.UTF8);
                tw = new XmlTextWriter(sw);
                tw.Formatting = Formatting.Indented;
                tw.Namespaces = true;
                tw.WriteStartDocument();
                tw.WriteStartElement(ROOT_ELEMENT_NAME);
                tw.WriteAttributeString(NAME_ATTRIBUTE, Name);
                tw.WriteAttributeString("version", "1.0");
                tw.WriteAttributeString("xmlns", null, null, BRILAZO_SCHEMA_NAMESPACE);
                tw.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                CultureInfo cultureInfo = m_rootNode.Culture.Length > 0 ? new CultureInfo(m_rootNode.Culture) : CultureInfo.CurrentCulture;

                // If the root node is empty, SaveNode writes nothing and the file holds only
                // Configuration, which Load then reports as false because it finds no Node
                // element.
                SaveNode(m_rootNode, tw, cultureInfo);

                tw.WriteEndElement();
                tw.WriteEndDocument();
            }
            catch(XmlException)
            {
                return false;
            }
            catch(XPathException)
            {
                return false;
            }
            finally
            {
                if(sw != null)
                    sw.Close();
                if(tw != null)
                    tw.Close();
                if(fs != null)
                    fs.Close();
            }
            // True is reached only when no XML or XPath exception occurred; IO errors such as a
            // locked file or a missing directory permission are not caught and reach the caller.
            return true;
        }

        public bool Load(string configurationFile)
        {
            // The new filename is kept even if loading fails, so later parameterless Load and Save
            // calls use it.
            m_filename = configurationFile;
            return Load();
        }

        protected bool LoadNode (ConfigurationNode node, XPathNavigator nav, CultureInfo cultureInfo)
        {
            // An element with no children leaves the node as it is.
            if(!nav.MoveToFirstChild())
                return true;
            do
            {
                // continue in a do-while still evaluates MoveToNext, so text, comments and
                // whitespace between elements are skipped instead of ending the loop.
                if(nav.NodeType != XPathNodeType.Element)
                    continue;
                if(nav.Name == NODE_ELEMENT_NAME)
                {
                    string attrName = nav.GetAttribute(NAME_ATTRIBUTE, String.Empty);
                    // The name is parsed as a path, so a name such as a.b creates or reuses node a
                    // and its child b and loads the content into b; an empty name yields no
                    // segments, CreateSubNode returns node itself, and the content merges into the
                    // parent.
                    ConfigurationPath path = new ConfigurationPath(attrName);
                    ConfigurationNode subNode = node.CreateSubNode(path);
                    string culture = nav.GetAttribute(CULTURE_ATTRIBUTE, String.Empty);
                    // Set even when the attribute is missing; the empty string then makes the node
                    // inherit its parent's culture.
                    subNode.Culture = culture;
                    // The recursive call moves a copy of the navigator, so MoveToNext below goes on
                    // among this Node element's siblings, also when it has no children.
                    // Check if node has a specific culture
                    if(subNode.Culture.Length > 0 && String.Compare (subNode.Culture, cultureInfo.Name, true) != 0)
                        LoadNode (subNode, nav.Clone(), new CultureInfo(subNode.Culture));
                    else
                        LoadNode (subNode, nav.Clone(), cultureInfo);
                }
                else if(nav.Name == KEY_ELEMENT_NAME)
                {
                    string keyName = nav.GetAttribute(NAME_ATTRIBUTE, String.Empty);
                    string objectType = nav.GetAttribute(TYPE_ATTRIBUTE, String.Empty);
                    string strValue = nav.GetAttribute(VALUE_ATTRIBUTE, String.Empty);
                    object value = null;
                    // With throwOnError false an unknown or unloadable type gives null and the key
                    // is skipped; the type string is expected in the form SaveNode writes.
                    Type type = Type.GetType(objectType, false);
                    if(type != null)
                    {
                        TypeConverter converter = TypeDescriptor.GetConverter (type);
                        value = converter.ConvertFromString(null, cultureInfo, strValue);
                    }
                    // A key whose conversion gives null is not stored, so a key of that name
                    // already in the node keeps its value.
                    if (value != null)
                        node[keyName] = value;
                }
            }while (nav.MoveToNext());
            return true;
        }

        public bool Save(string configurationFile)
        {
            m_filename = configurationFile;
            return Save();
        }

        protected bool SaveNode (ConfigurationNode node, XmlTextWriter wr, CultureInfo cultureInfo)
        {
            // Nodes with neither keys nor subnodes produce no element, so they are not present
            // after a save and load.
            if (node.Empty)
                return true;
            wr.WriteStartElement(NODE_ELEMENT_NAME);
               wr.WriteAttributeString(NAME_ATTRIBUTE, node.Name);
            if(node.Culture.Length > 0)
                wr.WriteAttributeString(CULTURE_ATTRIBUTE, node.Culture);
            // Check if node has a specific culture
            CultureInfo subCultureInfo;
            // Compared case-insensitively with the inherited culture's name; only a differing name
            // builds a new CultureInfo, whose constructor throws for an unknown name.
            if(node.Culture.Length > 0 && String.Compare (node.Culture, cultureInfo.Name, true) != 0)
                subCultureInfo = new CultureInfo(node.Culture);
            else
                subCultureInfo = cultureInfo;
            // Subnodes are written before the node's keys; LoadNode accepts Node and Key children
            // in any order.
            foreach(ConfigurationNode subNode in node.Nodes)
                SaveNode(subNode, wr, subCultureInfo);
            foreach(string key in node.Keys)
            {
                object value = node[key];
                TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
                // Keys whose converter cannot produce a string are left out of the file.
                if(converter != null && converter.CanConvertTo(typeof(string)))
                {
                    string strValue = converter.ConvertToString(null, subCultureInfo, value);
                    wr.WriteStartElement(KEY_ELEMENT_NAME);
                       wr.WriteAttributeString(NAME_ATTRIBUTE, key);
                       // FullName, then a comma and the assembly's simple name with no version,
                       // which is the form Type.GetType reads back in LoadNode.
                       wr.WriteAttributeString(TYPE_ATTRIBUTE, value.GetType().FullName + ", " + value.GetType().Assembly.GetName().Name);
                       wr.WriteAttributeString(VALUE_ATTRIBUTE, (strValue != null) ? strValue : String.Empty);
                    wr.WriteEndElement();
                }
            }
            wr.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Because a handler is attached, schema violations are reported here instead of being
        /// thrown, and the method returns for every severity, so a file that breaks the schema
        /// still loads as far as LoadNode can read it.
        /// </summary>
        protected void ValidationCallback (object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Warning)
                return;
        }
    }
}

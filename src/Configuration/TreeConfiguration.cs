using System;

namespace BrilaZo.Configuration
{
    /// <summary>
    /// Root of a settings tree addressed by paths such as "a/b/key", where the last segment is a
    /// key and the earlier segments name nodes. Load and Save do nothing here and return false;
    /// subclasses supply storage.
    /// </summary>
    public class TreeConfiguration
    {
        /// <summary>
        /// Construct an empty TreeConfiguration
        /// </summary>
        public TreeConfiguration() : this(String.Empty) {}

        /// <summary>
        /// Construct an empty TreeConfiguration with a name
        /// </summary>
        /// <param name="configurationName"></param>
        public TreeConfiguration(string configurationName)
        {
            // Each collection view keeps this instance and resolves its path against the current
            // root at every access, so later changes to the tree show through.
            Nodes = new NodeCollection(this);
            Keys = new KeyCollection(this);
            Values = new ValueCollection(this);
            m_name = configurationName;
            // The root node takes the configuration name, but renaming the configuration later
            // through Name does not rename the root node.
            m_rootNode = new ConfigurationNode(configurationName);
        }

        /// <summary>
        /// Gets or sets the configuration's name.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Gets or sets the culture
        /// </summary>
        public string Culture
        {
            // Culture is stored on the root node, so Clear keeps it because Clear only empties
            // keys and subnodes.
            get {return m_rootNode.Culture;}
            set { m_rootNode.Culture = value; }
        }

        /// <summary>
        /// Gets or sets the value for a key on a specific path.
        /// </summary>
        public object this[string path]
        {
            get
            {
                // The getter never creates nodes; a missing node or key yields null. For example
                // "a/b/x" looks up key "x" on node "/a/b".
                ConfigurationPath cfgPath = new ConfigurationPath(path);
                if (cfgPath.Length == 0)
                    return null;

                string lastSegment = cfgPath.LastSegment;
                cfgPath.MoveToLastSegment();

                ConfigurationPath parentPath = new ConfigurationPath(cfgPath.GetCurrentSegmentParentPath());
                ConfigurationNode node;
                // A single segment such as "x" gives the parent path "/", which has no segments
                // and so stands for the root node.
                if (parentPath.Length == 0)
                    node = m_rootNode;
                else
                    node = m_rootNode.FindSubNode(parentPath);

                if (node == ConfigurationNode.NullNode)
                    return null;

                return node[lastSegment];
            }
            set
            {
                // In the setter, a null value removes the key instead of storing it, so null can
                // never be kept as a setting.
                ConfigurationPath cfgPath = new ConfigurationPath(path);
                if(cfgPath.Length == 0)
                    throw new ArgumentException("No configuration path specified");

                string lastSegment = cfgPath.LastSegment;
                ConfigurationNode node = null;
                if(cfgPath.Length == 1)
                {
                    node = m_rootNode;
                }
                else
                {
                    // Missing intermediate nodes are created, so setting "a/b/x" on an empty tree
                    // builds nodes "a" and "b".
                    cfgPath.MoveToLastSegment();

                    ConfigurationPath parentPath = new ConfigurationPath(cfgPath.GetCurrentSegmentParentPath());
                    node = m_rootNode.FindSubNode(parentPath);
                    // Create node if it does not exist
                    if (node ==  ConfigurationNode.NullNode)
                    {
                        // FindSubNode advanced the path cursor, so it must be rewound before
                        // CreateSubNode walks the same path again.
                        parentPath.MoveToFirstSegment();
                        node = m_rootNode.CreateSubNode(parentPath);
                    }
                }
                if (node != null)
                {
                    if (value != null)
                        node[lastSegment] = value;
                    else
                        node.RemoveKey(lastSegment);
                }
                else
                    throw new InvalidOperationException("Unable to create or find target node");
            }
        }

        public virtual bool Load()
        {
            return false;
        }

        public virtual bool Save()
        {
            return false;
        }

        /// <summary>
        /// Returns null rather than NullNode when nothing is found. An empty or root-only path
        /// returns the root node itself.
        /// </summary>
        public ConfigurationNode FindNode(string nodePath)
        {
            ConfigurationNode node = m_rootNode.FindSubNode(new ConfigurationPath(nodePath));
            if (node == ConfigurationNode.NullNode)
                return null;
            else
                return node;
        }

        /// <summary>
        /// Remove a node from the tree
        /// <param name="nodePath">Path to the node that should be removed</param>
        /// <returns>true if node was removed, false if node was not found</returns>
        /// </summary>
        public bool RemoveNode(string nodePath)
        {
            // A path with one segment has the parent path "/", which FindSubNode resolves to the
            // root node.
            ConfigurationPath path = new ConfigurationPath(nodePath);
            if(path.Length == 0)
                return false;

            path.MoveToLastSegment();
            string lastSegment = path.CurrentSegment;
            string parentPath = path.GetCurrentSegmentParentPath();
            if (parentPath.Length > 0)
            {
                ConfigurationPath nodeParentPath = new ConfigurationPath(parentPath);
                ConfigurationNode node = m_rootNode.FindSubNode(nodeParentPath);
                if (node != ConfigurationNode.NullNode)
                {
                    // True only when a child by that name was there to remove.
                    int count = node.Nodes.Count;
                    node.RemoveSubNode(lastSegment);
                    return node.Nodes.Count < count;
                }
            }
            return false;
        }

        /// <summary>
        /// Clear all data
        /// </summary>
        public void Clear()
        {
            m_rootNode.Clear();
        }

        string m_name;
        protected ConfigurationNode m_rootNode;

        public readonly NodeCollection Nodes;
        public readonly KeyCollection Keys;
        public readonly ValueCollection Values;

        public class NodeCollection
        {
            public NodeCollection (TreeConfiguration cfg)
            {
                m_treeConfiguration = cfg;
            }

            public System.Collections.ICollection this[string path]
            {
                get
                {
                    // Unlike FindNode, a missing path is not turned into null here; the result
                    // comes from the shared NullNode.
                    ConfigurationPath cfgPath = new ConfigurationPath(path);
                    ConfigurationNode node = m_treeConfiguration.m_rootNode.FindSubNode(cfgPath);
                    return node.Nodes;
                }
            }
            private TreeConfiguration m_treeConfiguration;
        }

        public class KeyCollection
        {
            public KeyCollection (TreeConfiguration cfg)
            {
                m_treeConfiguration = cfg;
            }

            /// <summary>
            /// Gets the collection with all keys on a specific path.
            /// </summary>
            public System.Collections.ICollection this[string path]
            {
                get
                {
                    ConfigurationPath cfgPath = new ConfigurationPath(path);
                    ConfigurationNode node = m_treeConfiguration.m_rootNode.FindSubNode(cfgPath);
                    return node.Keys;
                }
            }
            private TreeConfiguration m_treeConfiguration;
        }

        public class ValueCollection
        {
            public ValueCollection (TreeConfiguration cfg)
            {
                m_treeConfiguration = cfg;
            }

            /// <summary>
            /// Gets the collection with all values on a specific path.
            /// </summary>
            public System.Collections.ICollection this[string path]
            {
                get
                {
                    ConfigurationPath cfgPath = new ConfigurationPath(path);
                    ConfigurationNode node = m_treeConfiguration.m_rootNode.FindSubNode(cfgPath);
                    return node.Values;
                }
            }
            private TreeConfiguration m_treeConfiguration;
        }
    }
}

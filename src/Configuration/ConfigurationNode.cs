using System;
using System.Collections;
using System.Collections.Specialized;

namespace BrilaZo.Configuration
{
    /// <summary>
    /// A case-insensitive tree node: child names and key names are looked up ignoring case.
    /// </summary>
    public class ConfigurationNode
    {
        internal ConfigurationNode (string name)
        {
            m_name = name;
        }

        public string Name
        {
            get {return m_name;}
        }

        /// <summary>
        /// Gets a non existing node
        /// </summary>
        public static ConfigurationNode NullNode
        {
            // A single shared sentinel with the name "<null node>", compared by reference to
            // signal that a node was not found.
            get {return m_nullNode;}    
        }

        /// <summary>
        /// Gets or sets a value for a key
        /// </summary>
        public object this[string key]
        {
            // Returns null for a missing key, because HybridDictionary returns null and does not
            // throw.
            get { return m_keyValues[key]; }
            set { m_keyValues[key] = value; }
        }

        /// <summary>
        /// Gets a collections of nodes
        /// </summary>
        public ICollection Nodes
        {
            get { return m_childNodes.Values; }
        }

        /// <summary>
        /// Gets a collections of keys
        /// </summary>
        public ICollection Keys
        {
            get { return m_keyValues.Keys; }
        }

        /// <summary>
        /// Gets a collections of values
        /// </summary>
        public ICollection Values
        {
            get { return m_keyValues.Values; }
        }

        /// <summary>
        /// Gets or sets a culture setting for this node
        /// </summary>
        public string Culture
        {
            get {return m_culture;}
            set {m_culture = value;}
        }

        /// <summary>
        /// Gets whether this node has subnodes or not
        /// </summary>
        public bool HasSubNodes
        {
            get {return (m_childNodes.Count != 0);}
        }

        /// <summary>
        /// Gets whether this node has keys or not
        /// </summary>
        public bool HasKeys
        {
            get {return (m_keyValues.Count != 0);}
        }

        /// <summary>
        /// Gets whether this node is completely empty or not
        /// </summary>
        public bool Empty
        {
            get {return (!HasSubNodes && !HasKeys);}
        }

        /// <summary>
        /// Find select the node specified by path.
        /// </summary>
        /// <param name="path">Path string of the target node (e.g. RootNode.Data.LastFile)</param>
        /// <returns>if successful the subnode, otherwise NullNode</returns>
        public ConfigurationNode FindSubNode (ConfigurationPath path)
        {
            // An empty path, or one that is just a separator (for example "/"), resolves to this
            // node.
            if(path.Length == 0 || (path.Length == 1 && path.CurrentSegment.Length == 0))
                return this;
            string segment = path.CurrentSegment;
            // Find the subnode
            if(!m_childNodes.Contains(segment))
                return ConfigurationNode.m_nullNode;
            // The path cursor is advanced in place, so callers cannot reuse the same path object
            // without rewinding it.
            path.MoveToNextSegment();
            // path only has one segment -> last segment in list found
            if(path.EndOfPath)
                return (ConfigurationNode)m_childNodes[segment];
            // search the subnode for the specified path
            ConfigurationNode subNode = (ConfigurationNode)m_childNodes[segment];
            return subNode.FindSubNode(path);
        }

        /// <summary>
        /// Create a configuration node with path.
        /// </summary>
        /// <remarks>
        /// This function will create all nodes specified by the path.
        /// </remarks>
        /// <param name="path">Path string for the new node (e.g. RootNode.Data.LastFile)</param>
        /// <returns>The created node</returns>
        public ConfigurationNode CreateSubNode (ConfigurationPath path)
        {
            if(path.Length == 0)
                return this;
            string segment = path.CurrentSegment;
            // Empty segments, as in "a//b", are rejected rather than creating nodes without names.
            if(segment.Length == 0)
                throw new NotSupportedException("Cannot specify an empty string as a node name");
            ConfigurationNode createdNode = null;
            bool bAlreadyExists = m_childNodes.Contains(segment);
            if(bAlreadyExists)
                createdNode = (ConfigurationNode)m_childNodes[segment];
            else
            {
                createdNode = new ConfigurationNode(segment);
                m_childNodes.Add(segment, createdNode);
            }
            path.MoveToNextSegment();
            // path only had one segment
            if(path.EndOfPath)
                return createdNode;
            // Find subnode
            return createdNode.CreateSubNode (path);
        }

        /// <summary>
        /// Remove a subnode
        /// </summary>
        /// <param name="subNode">Node name</param>
        public void RemoveSubNode(string subNode)
        {
            m_childNodes.Remove(subNode);
        }

        /// <summary>
        /// Removes a key
        /// </summary>
        /// <param name="key">Key to ben removed</param>
        public void RemoveKey(string key)
        {
            m_keyValues.Remove(key);
        }

        /// <summary>
        /// Removes all keys and subnodes.
        /// </summary>
        public void Clear()
        {
            m_childNodes.Clear();
            m_keyValues.Clear();
        }

        private string m_name;
        /// <summary>
        /// The HybridDictionary instances are created with case-insensitive keys, so "Data" and
        /// "data" refer to the same entry.
        /// </summary>
        private HybridDictionary m_childNodes = new HybridDictionary(true) ;
        private HybridDictionary m_keyValues = new HybridDictionary(true);
        private string m_culture = String.Empty;
        private static readonly ConfigurationNode m_nullNode = new ConfigurationNode ("<null node>");
    }
}

using System;
using System.Text;

namespace BrilaZo.Configuration
{
    /// <summary>
    /// A cursor over path segments. Any of '/', '.', and '\' separates segments, so "a.b/c" has
    /// three segments: a, b, c.
    /// </summary>
    public class ConfigurationPath
    {
        /// <summary>
        /// Construct a path out of a path string. E.g. /path/2/a
        /// </summary>
        /// <param name="path">Path string</param>
        internal ConfigurationPath (string path)
        {
            // Uses the default separators; setting Separators later does not split the path again.
            SetPath (path);
        }

        /// <summary>
        /// Gets or sets the separators for the path.
        /// Default separator is '/'
        /// </summary>
        public char[] Separators
        {
            set {m_separators = value;}
            get {return m_separators;}
        }

        /// <summary>
        /// Gets the first segment of the path.
        /// </summary>
        public string FirstSegment
        {
            get
            {
                if(m_path.Length > 0)
                    return m_path[0];
                throw new InvalidOperationException("No path set");
            }
        }

        /// <summary>
        /// Gets the current segment of the path.
        /// </summary>
        public string CurrentSegment
        {
            get
            {
                if(m_currentSegmentIdx != -1 && m_currentSegmentIdx < m_path.Length)
                    return m_path[m_currentSegmentIdx];
                throw new InvalidOperationException("No path set");
            }
        }

        /// <summary>
        /// Gets the last segment of the path.
        /// </summary>
        public string LastSegment
        {
            get
            {
                if(m_path.Length > 0)
                    return m_path[m_path.Length - 1];
                throw new InvalidOperationException("No path set");
            }
        }

        /// <summary>
        /// Gets the number of segments of the path.
        /// </summary>
        public uint Length
        {
            get
            {
                if(m_path == null)
                    return 0;
                return (uint)m_path.Length;
            }
        }

        /// <summary>
        /// Gets if the end of the path has been reached or not.
        /// </summary>
        public bool EndOfPath
        {
            get{return (m_currentSegmentIdx == -1 || m_path == null || m_currentSegmentIdx >= m_path.Length);}
        }

        /// <summary>
        /// Sets the path.
        /// </summary>
        /// <param name="path">Path string.</param>
        public void SetPath (string path)
        {
            // Remove the leading separator first because otherwise there would be
            // an empty first segment
            string tempPath = path.TrimStart(m_separators);
            // Split always returns at least one element, so an empty path, or one of separators
            // only, is given no segments and a Length of 0.
            string[] pathSegments = (tempPath.Length > 0) ? tempPath.Split(m_separators) : new string[0];
            if(pathSegments.Length > 0)
            {
                m_path = pathSegments;
                m_currentSegmentIdx = (m_path.Length > 0) ? 0 : -1;
                return;
            }
            m_path = pathSegments;
            m_currentSegmentIdx = -1;
        }

        /// <summary>
        /// Moves to the first segment of the path.
        /// </summary>
        public void MoveToFirstSegment ()
        {
            if(m_path.Length > 0)
            {
                m_currentSegmentIdx = 0;
                return;                
            }
            throw new InvalidOperationException("No path set");            
        }

        /// <summary>
        /// Moves to the previous segment of the path.
        /// </summary>
        public void MoveToPrevSegment()
        {
            if(m_currentSegmentIdx > 0)
            {
                m_currentSegmentIdx--;
                return;
            }
            throw new InvalidOperationException("No path set");            
        }

        /// <summary>
        /// Moves to the next segment of the path.
        /// </summary>
        public void MoveToNextSegment()
        {
            // Advancing one step past the last segment is allowed so that EndOfPath becomes true;
            // a further call throws.
            if(m_currentSegmentIdx < m_path.Length)
            {
                m_currentSegmentIdx++;
                return;
            }
            throw new InvalidOperationException("No path set");            
        }

        /// <summary>
        /// Moves to the last segment of the path.
        /// </summary>
        public void MoveToLastSegment()
        {
            if(m_path != null && m_path.Length > 0)
            {
                m_currentSegmentIdx = m_path.Length - 1;
                return;
            }
            throw new InvalidOperationException("No path set");            
        }

        /// <summary>
        /// Gets the parent path of the current segment.
        /// </summary>
        /// <returns>The parent path string</returns>
        public string GetCurrentSegmentParentPath()
        {
            if(m_path == null || m_path.Length == 0 || m_currentSegmentIdx == -1)
                return String.Empty;
            // The result always starts with the first separator. For index 2 on a/b/c it gives
            // "/a/b", and for index 0 it gives "/".
            string sep = (m_separators.Length > 0) ? m_separators[0].ToString() : "/";
            StringBuilder sb = new StringBuilder(sep);
            for(int i = 0; i < m_currentSegmentIdx; i++)
            {
                sb.Append(m_path[i]);
                if(m_currentSegmentIdx > (i+1))
                    sb.Append(sep);
            }
            return sb.ToString();
        }

        private string[] m_path;
        private int m_currentSegmentIdx = -1;
        private char[] m_separators = { '/', '.', '\\' };
    }
}

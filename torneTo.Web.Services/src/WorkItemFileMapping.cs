/*
 * Reads an XML file that groups work item ids under type ids and loads it into a case-insensitive
 * map from type to work item ids. The reader fills its WorkItemFileMapping while loading, and
 * callers then read it through Mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    internal sealed class WorkItemMappingReader : BaseXmlReader
    {
        #region Variables

        private const string XML_NODE_TYPE = "Type";
        private const string XML_NODE_WORKITEM = "WorkItem";
        private const string XML_ATT_ID = "id";
        private WorkItemFileMapping mfileMapping = new WorkItemFileMapping();

        #endregion

        public WorkItemMappingReader(string path)
        {
            // A missing file is not an error: Load is skipped, so Mapping stays empty while the
            // path is still recorded.
            if(File.Exists(path))
            {
                this.Load(path);
            }

            _path = path;
        }

        public WorkItemFileMapping Mapping
        {
            get
            {
                return mfileMapping;
            }
        }

        /// <summary>
        /// Expects Type children, each with an id attribute, that hold WorkItem children with id
        /// attributes. For example, Type id="Bug" containing WorkItems "a" and "b" gives the
        /// mapping "bug" → [a, b]. A missing id attribute comes back as an empty string and is
        /// stored as-is.
        /// </summary>
        protected override void LoadModelFromXML(XmlNode documentElemenetNode)
        {

            XmlNodeList types = documentElemenetNode.SelectNodes(XML_NODE_TYPE);
            string workitemId = string.Empty;
            string typeId = string.Empty;
            if (types != null)
            {
                for (int i = 0; i < types.Count; i++)
                {
                    XmlElement type = types[i] as XmlElement;

                    XmlNodeList workitems = type.SelectNodes(XML_NODE_WORKITEM);
                    typeId = type.GetAttribute(XML_ATT_ID);

                    for (int j = 0; j < workitems.Count; j++)
                    {
                        XmlElement workItem = workitems[j] as XmlElement;
                        workitemId = workItem.GetAttribute(XML_ATT_ID);
                        mfileMapping.Add(typeId, workitemId);
                    }
                }
            }
        }

        protected override XmlDocument GetModelAsXMLDocument()
        {
            // This reader can only load; turning the mapping back into XML always throws.
            throw new NotSupportedException();
        }
    }

    internal class WorkItemFileMapping
    {
        private Dictionary<string, IList<string>> mWIMapping = null;
        internal WorkItemFileMapping()
        {
            mWIMapping = new Dictionary<string, IList<string>>();

        }

        /// <summary>
        /// Keys are lower-cased, so "Bug" and "BUG" share one list. Ids are appended without a
        /// duplicate check, so a repeated entry appears twice.
        /// </summary>
        public void Add(string type, string wi)
        {
            IList<string> wiTypes;
            string key = type.ToLower();
            if (mWIMapping.ContainsKey(key))
            {
                wiTypes = mWIMapping[key];
                wiTypes.Add(wi);
            }
            else
            {
                wiTypes = new List<string>();
                wiTypes.Add(wi);
                mWIMapping.Add(key, wiTypes);
            }
        }

        /// <summary>
        /// A null or empty type gives null, and an unknown type gives a new empty list. A known
        /// type returns the stored list itself, so changes the caller makes to it alter the
        /// mapping.
        /// </summary>
        public IList<string> Get(string type)
        {
            if(string.IsNullOrEmpty(type))
                return null;

            IList<string> wiTypes = new List<string>();
            string key = type.ToLower();
            if (mWIMapping.ContainsKey(key))
            {
                wiTypes = mWIMapping[key];
            }

            return wiTypes;
        }
    }
}

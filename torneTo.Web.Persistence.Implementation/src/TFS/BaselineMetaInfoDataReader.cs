/*
 * Fills a BaselineMetaInfoCollection from an XML file and writes it back. The file has a Baselines
 * root with one Baseline element per baseline, holding label, work item count, creator and created
 * date as attributes. The constructor loads the file only when it exists, so a missing file yields
 * an empty collection, and it records the path in either case. LoadModelFromXML and
 * GetModelAsXMLDocument override BaseXmlReader hooks and use the same element and attribute names,
 * so what one writes the other reads.
 */
using System;
using System.IO;
using System.Xml;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    // Loads and saves the baseline meta information of an xml file.
    #region MetaInfoReader BaselineMetaInfoDataReader 
    internal sealed class BaselineMetaInfoDataReader : BaseXmlReader   
    {
        #region Member variables
        #region Constant for XML document nodes and attributes
        //constant for XML document elements and attributes
        private const string XML_NODE_SPECIFICATIONS     = "Baselines";
        /// <summary>
        /// The attribute names are lower case, and XML matching is case-sensitive, so the written
        /// and read spellings must stay identical.
        /// </summary>
        private const string XML_NODE_SPECFICATION       = "Baseline";
        private const string XML_ATT_BASELINELBEL        = "baselinelabel";
        private const string XML_ATT_WORKITEMCOUNT       = "workitemcount";
        private const string XML_ATT_CREATEDBY           = "createdby";
        private const string XML_ATT_CREATEDDATE         = "createddate";

        #endregion

        /// <summary>
        /// Created once per reader. Loading adds to it, and the property hands out this same
        /// instance, so changes made through it are what GetModelAsXMLDocument writes.
        /// </summary>
        private BaselineMetaInfoCollection mBaselineMetaInfoCollection  = new BaselineMetaInfoCollection();
        #endregion
        #region Constructors
        public BaselineMetaInfoDataReader(string path) : base()
        {   
            // File.Exists also returns false for a null or empty path or one the process cannot
            // access, and each of these starts with an empty collection.
            if (File.Exists(path))
            {
                this.Load(path);
            }
            
            this._path = path;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the live collection, not a copy.
        /// </summary>
        public BaselineMetaInfoCollection BaselineMetaInfoCollection
        {
            get { return mBaselineMetaInfoCollection; }
        }
        #endregion

        #region Overriden Method

       
        protected override void LoadModelFromXML(XmlNode documentElemenetNode)
        {
            // The relative name selects only Baseline elements that are direct children of the
            // root.
            XmlNodeList metaNodelst = documentElemenetNode.SelectNodes(XML_NODE_SPECFICATION);
            string strBaselineLabel = string.Empty;
            if (metaNodelst != null)
            {
               
                for (int i = 0; i < metaNodelst.Count; i++)
                {
                    XmlElement metaElement = metaNodelst[i] as XmlElement;
                    // GetAttribute returns "" for a missing attribute, so a missing label, creator
                    // or date becomes an empty string.
                    strBaselineLabel = metaElement.GetAttribute(XML_ATT_BASELINELBEL);
                    // The work item count is required: a missing attribute gives "", and
                    // Convert.ToInt32 throws FormatException on that as on any non-numeric text,
                    // ending the load with the earlier entries already added.
                    int WorkItemCount = Convert.ToInt32(metaElement.GetAttribute(XML_ATT_WORKITEMCOUNT));
                    string createdBy = metaElement.GetAttribute(XML_ATT_CREATEDBY);
                    // The date is kept as text exactly as stored and is never parsed.
                    string createddate = metaElement.GetAttribute(XML_ATT_CREATEDDATE);

                    var baseLine = new BaselineMetaInfo
                    {
                        BaselineLabel = strBaselineLabel,
                        CreatedBy     = createdBy,
                        CreatedDate   = createddate,
                        WorkItemCount = WorkItemCount
                    };

                    if (!mBaselineMetaInfoCollection.Contains(baseLine))
                    {
                        mBaselineMetaInfoCollection.Add(baseLine);
                    }
                }
            }
        }
       

        /// <summary>
        /// Builds a new document on each call: a UTF-8 declaration, the Baselines root, and one
        /// Baseline element per entry in collection order.
        /// </summary>
        protected override XmlDocument GetModelAsXMLDocument()
        {
            //create xml document
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            
           //The following base element or elements are outer nodes - 
           //there will not be any attributes associated with this element 
            XmlNode _baseXmlEle = doc.CreateNode(XmlNodeType.Element, XML_NODE_SPECIFICATIONS, null);

           //create nodes -- all are recurring nodes (they can appear more than once)
            XmlNode outerXmlNode = null;
           //attributes
            XmlAttribute att = null;

            for (int i = 0; i < mBaselineMetaInfoCollection.Count; i++)
            {
                outerXmlNode = doc.CreateNode(XmlNodeType.Element, XML_NODE_SPECFICATION, null);
                    att = doc.CreateAttribute(XML_ATT_BASELINELBEL);
                    att.InnerText = mBaselineMetaInfoCollection[i].BaselineLabel;
                    outerXmlNode.Attributes.Append(att);
                    att = doc.CreateAttribute(XML_ATT_WORKITEMCOUNT);
                    att.InnerText = mBaselineMetaInfoCollection[i].WorkItemCount.ToString();
                    outerXmlNode.Attributes.Append(att);
                    att = doc.CreateAttribute(XML_ATT_CREATEDBY);
                    att.InnerText = mBaselineMetaInfoCollection[i].CreatedBy;
                    outerXmlNode.Attributes.Append(att);
                    att = doc.CreateAttribute(XML_ATT_CREATEDDATE);
                    // The created date is written back as the same string that was read or set,
                    // with no reformatting.
                    att.InnerText = mBaselineMetaInfoCollection[i].CreatedDate;
                    outerXmlNode.Attributes.Append(att);

                _baseXmlEle.AppendChild(outerXmlNode);
            }

            // The root is attached after all its children have been added, and after the
            // declaration, so the declaration stays first.
            doc.AppendChild(_baseXmlEle);
            return doc;
        }
        #endregion
    }
    #endregion
}

/*
 * Reads an XML file whose root holds Product elements, each with an id attribute and child
 * elements carrying a code attribute, into a map from lower-cased product id to its list of codes,
 * and answers lookups from that map. The constructor loads the file through the base reader only
 * when the file exists. LoadModelFromXML is the only place that fills the map, and
 * GetAllowedFeatures only reads it. GetModelAsXMLDocument builds the empty shape of such a
 * document: the declaration and the root element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using torneTo.Web.Common;
using System.IO;


namespace torneTo.BAL
{
    public class MRAzureLicenseMappingReader : BaseXmlReader
    {

        #region Private fields
        /// <summary>
        /// Maps each lower-cased product id to its feature codes. It stays null until
        /// LoadModelFromXML assigns it, and GetAllowedFeatures treats null as having no features.
        /// </summary>
        Dictionary<String, List<String>> mFeatureMapping;

        
        //Product name
        private const string XML_ROOT_NODE_MR_AZURE_LICENSE = "MRAzureLicense";
        private const string XML_NODE_PRODUCT = "Product";
        private const string XML_ATT_ID = "id";
        private const string XML_ATT_CODE = "code";
        


        #endregion

        #region Constructor definition

        /// <summary>
        /// Initializes a new instance of the <see cref="MRAzureLicenseMappingReader"/> class with the
        /// specified path
        /// </summary>
        /// <param name="filePath">The specified path</param>
        public MRAzureLicenseMappingReader(string filePath)
        {
            DebugLogger.LogStart(nameof(MRAzureLicenseMappingReader), "MRAzureLicenseMappingReader()");
            // A missing file is not an error: nothing is loaded, but the path is still recorded
            // below.
            if (File.Exists(filePath))
            {
                base.Load(filePath);
            }

            _path = filePath;
            DebugLogger.LogEnd(nameof(MRAzureLicenseMappingReader), "MRAzureLicenseMappingReader()");
        }

        #endregion

        #region Method definition

        /// <summary>
        /// Returns the list stored for productName, or a new empty list when the map is unset, the
        /// name is null or empty, or the name is absent. Keys were lower-cased at load but the name
        /// is not, so only a lower-case name matches: "abc" finds a product with id "ABC", and
        /// "ABC" does not. The stored list itself is returned, so a caller that changes it also
        /// changes the map's entry.
        /// </summary>
        public List<String> GetAllowedFeatures(String productName)
        { 
            DebugLogger.LogStart(nameof(MRAzureLicenseMappingReader), "GetAllowedFeatures");
            List<String> features = new List<string>();
            if (mFeatureMapping != null && !string.IsNullOrEmpty(productName) && mFeatureMapping.ContainsKey(productName))
            {
                features = mFeatureMapping[productName];
            }
            DebugLogger.LogEnd(nameof(MRAzureLicenseMappingReader), "GetAllowedFeatures");
            return features;
        }

        /// <summary>
        /// Creates empty XML document with the declaration and the nodes that specify the version info
        /// and the XML header node
        /// </summary>
        /// <returns></returns>
        protected override XmlDocument GetModelAsXMLDocument()
        {
            DebugLogger.LogStart(nameof(MRAzureLicenseMappingReader), "GetModelAsXMLDocument");
            //Create the XML document and specify the version info
            XmlDocument document = new XmlDocument();

            // The result holds only the declaration and an empty root element named
            // MRAzureLicense, with no Product children.
            XmlDeclaration xmrlDeclaration = document.CreateXmlDeclaration("1.0", "utf-8", null);
            document.AppendChild(xmrlDeclaration);

            //Add the XML header node
            XmlNode formatNode = document.CreateNode(XmlNodeType.Element, XML_ROOT_NODE_MR_AZURE_LICENSE, null);
            document.AppendChild(formatNode);

            DebugLogger.LogEnd(nameof(MRAzureLicenseMappingReader), "GetModelAsXMLDocument");
            return document;
        }
        protected override void LoadModelFromXML(XmlNode documentElemenetNode)
        {
            DebugLogger.LogStart(nameof(MRAzureLicenseMappingReader), "LoadModelFromXML");

            // A bare element name in SelectNodes matches only direct Product children of the
            // passed node, not deeper ones.
            var configNodes = documentElemenetNode.SelectNodes(XML_NODE_PRODUCT);

            if (configNodes != null)
            {
                // The map is replaced on each load, so loading again drops earlier entries.
                mFeatureMapping = new Dictionary<string, List<string>>();

                for (int i = 0; i < configNodes.Count; i++)
                {
                    List<string> productAttributes = new List<string>();
                    XmlElement element = configNodes[i] as XmlElement;
                    string productID = element.GetAttribute(XML_ATT_ID).ToLower();
                    // Every child node of the product contributes its code attribute, in document
                    // order.
                    for (int j = 0; j < element.ChildNodes.Count; j++)
                    {
                        XmlElement element2 = element.ChildNodes.Item(j) as XmlElement;
                        productAttributes.Add(element2.GetAttribute(XML_ATT_CODE));
                    }

                    // With duplicate ids the first product wins; later ones are skipped instead of
                    // making Add throw.
                    if (!mFeatureMapping.ContainsKey(productID))
                    {
                        mFeatureMapping.Add(productID, productAttributes);
                    }
                }
            }
            DebugLogger.LogEnd(nameof(MRAzureLicenseMappingReader), "LoadModelFromXML");
        }

        #endregion
    }
}

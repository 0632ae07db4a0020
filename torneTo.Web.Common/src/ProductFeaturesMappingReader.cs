/*
 * Holds two maps read from XML: feature codes to mapping values, and stakeholder operation ids to
 * their visible text, taken from Operation elements nested under each Feature. LoadModelFromXML
 * fills both maps from the Feature children of a node. GetModelAsXMLDocument rebuilds a document
 * from them, nesting operations under a feature by substring match on its mapping value rather
 * than by where they were read from. The public getters only read the maps and treat a map that
 * was never loaded as empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.Web.Common
{
    public class ProductFeaturesMappingReader : BaseXmlReader
    {
        /// <summary>
        /// Maps feature code to mapping value; the first occurrence of a code wins, and a Feature
        /// without a code attribute is stored under the empty string.
        /// </summary>
        Dictionary<string, string> mFeatureMapping;
        /// <summary>
        /// Maps operation id to the raw text of its visible attribute, flattened across all
        /// features; the text is parsed to bool only in GetStakeHolderOperationsList.
        /// </summary>
        Dictionary<string, string> mStakeHolderFeatureMapping;

        #region XML Elements & Attributes

        private const string XML_ROOT_NODE_PRODUCT = "ProductFeaturesMapping";

        private const string XML_NODE_PRODUCT_FEATURES = "Feature";
        private const string XML_ATT_CODE = "code";
        private const string XML_ATT_MAPPING = "mapping";

        #region Stake Holder Product Operation related XML Nodes

        private const string XML_NODE_STAKEHOLDER_PRODUCT_OPERATIONS = "Operation";
        private const string XML_ATT_STAKEHOLDER_PRODUCT_OPERATIONS_ID = "id";
        private const string XML_ATT_STAKEHOLDER_PRODUCT_OPERATIONS_STATUS = "visible";

        #endregion
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Load is skipped when the file does not exist, and _path is stored either way.
        /// </summary>
        public ProductFeaturesMappingReader(string filePath) : base()
        {
            DebugLogger.LogStart("ProductFeaturesMappingReader", "ProductFeaturesMappingReader-Constructor");
            if (System.IO.File.Exists(filePath))
            {
                Load(filePath);
            }
            _path = filePath;
            DebugLogger.LogEnd("ProductFeaturesMappingReader", "ProductFeaturesMappingReader-Constructor");
        }

        /// <summary>
        /// Same as the single-argument constructor, but passes encrypted and encryptionKey on to
        /// Load.
        /// </summary>
        public ProductFeaturesMappingReader(string filePath, bool encrypted, string encryptionKey) : base()
        {
            DebugLogger.LogStart("ProductFeaturesMappingReader", "ProductFeaturesMappingReader-Constructor-filePath,encrypted,encryptionKey");
            if (System.IO.File.Exists(filePath))
            {
                Load(filePath, encrypted, encryptionKey);
            }
            _path = filePath;
            DebugLogger.LogEnd("ProductFeaturesMappingReader", "ProductFeaturesMappingReader-Constructor-filePath,encrypted,encryptionKey");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Trial callers get every mapping value, including empty ones and duplicates. Otherwise
        /// each code in lstCodes is looked up in order, skipping empty codes, unknown codes and
        /// empty mappings; for example, map {A→"v1", B→""} with codes [A, B, C, A] gives ["v1",
        /// "v1"]. A null lstCodes outside trial gives an empty list.
        /// </summary>
        public List<string> GetAllowedFeatures(bool isTrial, List<string> lstCodes = null)
        {
            DebugLogger.LogStart("ProductFeaturesMappingReader", "GetAllowedFeatures");
            List<string> allowedFeature = new List<string>();
            if (mFeatureMapping != null)
            {
                if (isTrial)
                {
                    DebugLogger.LogInfo("isTrial is true, returning all available features");
                    allowedFeature.AddRange(mFeatureMapping.Values.ToList());
                }
                else if (lstCodes != null)
                {
                    foreach (var featureCode in lstCodes)
                    {
                        if (!string.IsNullOrEmpty(featureCode) && mFeatureMapping.ContainsKey(featureCode))
                        {
                            string featureMapping = mFeatureMapping[featureCode];
                            if (!string.IsNullOrEmpty(featureMapping))
                            {
                                allowedFeature.Add(featureMapping);
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd("ProductFeaturesMappingReader", "GetAllowedFeatures");
            return allowedFeature;
        }

        /// <summary>
        /// bool.Parse accepts only true or false, ignoring case and surrounding whitespace; a
        /// missing or other visible value throws FormatException out of this method.
        /// </summary>
        public Dictionary<string, bool> GetStakeHolderOperationsList()
        {
            DebugLogger.LogStart("ProductFeaturesMappingReader", "GetStakeHolderOperationsList");
            Dictionary<string, bool> operationList = new Dictionary<string, bool>();
            if (mStakeHolderFeatureMapping != null)
            {
                foreach(KeyValuePair<string, string> stakeHolderFeature in mStakeHolderFeatureMapping)
                {
                    operationList.Add(stakeHolderFeature.Key, bool.Parse(stakeHolderFeature.Value));
                }
            }
            DebugLogger.LogEnd("ProductFeaturesMappingReader", "GetStakeHolderOperationsList");
            return operationList;
        }

        /// <summary>
        /// Codes come back in the dictionary's enumeration order; the list is empty when nothing
        /// was loaded.
        /// </summary>
        public List<string> GetAllFeaturesCodes()
        {
            DebugLogger.LogStart("ProductFeaturesMappingReader", "GetAllFeaturesCodes");
            List<string> lstCodes = new List<string>();
            if (mFeatureMapping != null)
            {
                lstCodes.AddRange(mFeatureMapping.Keys);
            }
            DebugLogger.LogEnd("ProductFeaturesMappingReader", "GetAllFeaturesCodes");
            return lstCodes;
        }

        /// <summary>
        /// Builds the XML declaration and root, then one Feature element per code with code and
        /// mapping attributes, each holding its matching Operation elements.
        /// </summary>
        protected override XmlDocument GetModelAsXMLDocument()
        {
            DebugLogger.LogStart("GetModelAsXMLDocument", "ProductFeaturesMappingReader");
            XmlDocument xmlResult = new XmlDocument();
            xmlResult.AppendChild(xmlResult.CreateXmlDeclaration("1.0", "utf-8", null));

            XmlNode rootNode = xmlResult.CreateNode(XmlNodeType.Element, XML_ROOT_NODE_PRODUCT, null);
            XmlNode nodeProductFeatureMapping = null;
            XmlAttribute xmlAttributeFeatureMapping = null;

            XmlNode nodeStakeHolderProductOperation = null;
            XmlAttribute xmlAttributeStakeHolderProductOperations = null;

            try
            {
                // A null mFeatureMapping throws here, and a null mStakeHolderFeatureMapping throws
                // at the Where call. Either error is logged, and the root is still appended below
                // with whatever Feature elements were added before it.
                for (int count = 0; count < mFeatureMapping.Count; count++)
                {
                    //Setting ProductFeatures
                    nodeProductFeatureMapping = xmlResult.CreateNode(XmlNodeType.Element, XML_NODE_PRODUCT_FEATURES, null);
                    var item = mFeatureMapping.ElementAt(count);
                    string key = item.Key;
                    string value = item.Value;

                    xmlAttributeFeatureMapping = xmlResult.CreateAttribute(XML_ATT_CODE);
                    xmlAttributeFeatureMapping.InnerText = key;
                    nodeProductFeatureMapping.Attributes.Append(xmlAttributeFeatureMapping);

                    xmlAttributeFeatureMapping = xmlResult.CreateAttribute(XML_ATT_MAPPING);
                    xmlAttributeFeatureMapping.InnerText = value;
                    nodeProductFeatureMapping.Attributes.Append(xmlAttributeFeatureMapping);

                    rootNode.AppendChild(nodeProductFeatureMapping);

                    //Setting Stakeholder Operations
                    Dictionary<string, string> stakeHolderFeatureContainsFeatureViewId = mStakeHolderFeatureMapping
                        .Where(x => x.Key.Contains(item.Value))
                        .ToDictionary(x => x.Key, x => x.Value);

                    // The dictionary above holds every operation id that contains the feature's
                    // mapping value as a substring. With mappings "v1" and "v10", the id
                    // "v10.edit" is nested under both features, and an empty mapping value nests
                    // every operation.
                    for (int stakeFeatureCount = 0; stakeFeatureCount < stakeHolderFeatureContainsFeatureViewId.Count; stakeFeatureCount++)
                    {
                        nodeStakeHolderProductOperation = xmlResult.CreateNode(XmlNodeType.Element, XML_NODE_STAKEHOLDER_PRODUCT_OPERATIONS, null);

                        var stakeHolderItem = stakeHolderFeatureContainsFeatureViewId.ElementAt(stakeFeatureCount);
                        string stakeHolderKey = stakeHolderItem.Key;
                        string stakeHolderValue = stakeHolderItem.Value;

                        xmlAttributeStakeHolderProductOperations = xmlResult.CreateAttribute(XML_ATT_STAKEHOLDER_PRODUCT_OPERATIONS_ID);
                        xmlAttributeStakeHolderProductOperations.InnerText = stakeHolderKey;
                        nodeStakeHolderProductOperation.Attributes.Append(xmlAttributeStakeHolderProductOperations);

                        xmlAttributeStakeHolderProductOperations = xmlResult.CreateAttribute(XML_ATT_STAKEHOLDER_PRODUCT_OPERATIONS_STATUS);
                        xmlAttributeStakeHolderProductOperations.InnerText = stakeHolderValue;
                        nodeStakeHolderProductOperation.Attributes.Append(xmlAttributeStakeHolderProductOperations);

                        nodeProductFeatureMapping.AppendChild(nodeStakeHolderProductOperation);
                    }                    
                }
            }
            catch(Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            

            // Appended after the try block, so the document always gets its root even when
            // building failed partway.
            xmlResult.AppendChild(rootNode);
            DebugLogger.LogEnd("GetModelAsXMLDocument", "ProductFeaturesMappingReader");
            return xmlResult;
        }

        /// <summary>
        /// Reads direct Feature children of the given node and, separately, every Operation under
        /// them into one flat map. For a duplicate code or id, the first one seen is kept. Each map
        /// is rebuilt from scratch when its node list is found.
        /// </summary>
        protected override void LoadModelFromXML(XmlNode documentElemenetNode)
        {
            DebugLogger.LogStart("ProductFeaturesMappingReader", "LoadModelFromXML");
            XmlNodeList nodeListFeatures = documentElemenetNode.SelectNodes(XML_NODE_PRODUCT_FEATURES);
            if (nodeListFeatures != null)
            {
                mFeatureMapping = new Dictionary<string, string>();
                for (int count = 0; count < nodeListFeatures.Count; count++)
                {
                    XmlElement xmlElement = nodeListFeatures[count] as XmlElement;

                    // GetAttribute returns an empty string for a missing attribute, so such
                    // features are kept with an empty code or mapping.
                    string code = xmlElement.GetAttribute(XML_ATT_CODE);
                    string featureKey = xmlElement.GetAttribute(XML_ATT_MAPPING);
                    if (!mFeatureMapping.ContainsKey(code))
                    {
                        mFeatureMapping.Add(code, featureKey);
                    }
                }
            }

            // The path is relative to the given node, so only Operation elements under its direct
            // Feature children are read, and which Feature they sat under is not recorded.
            XmlNodeList operationProductsListFeatures = documentElemenetNode.SelectNodes("Feature/" + XML_NODE_STAKEHOLDER_PRODUCT_OPERATIONS);
            if(operationProductsListFeatures != null)
            {
                mStakeHolderFeatureMapping = new Dictionary<string, string>();
                for (var count = 0; count < operationProductsListFeatures.Count; count++)
                {
                    XmlElement xmlElement = operationProductsListFeatures[count] as XmlElement;

                    string id = xmlElement.GetAttribute(XML_ATT_STAKEHOLDER_PRODUCT_OPERATIONS_ID);
                    string accessStatus = xmlElement.GetAttribute(XML_ATT_STAKEHOLDER_PRODUCT_OPERATIONS_STATUS);
                    if (!mStakeHolderFeatureMapping.ContainsKey(id))
                    {
                        mStakeHolderFeatureMapping.Add(id, accessStatus);
                    }
                }
            }
            DebugLogger.LogEnd("ProductFeaturesMappingReader", "LoadModelFromXML");
        }
        #endregion
    }
}

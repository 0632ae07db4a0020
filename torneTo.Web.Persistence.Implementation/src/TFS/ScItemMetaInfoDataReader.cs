using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Class contains all the operations that are performed on the metadata file present on the disk
    /// </summary>
    internal sealed class ScItemMetaInfoDataReader : BaseXmlReader
    {
        //Holds the information present in the metadata file stored on the source control disk
        private ScItemCollection mScItemCollection = new ScItemCollection();
        
        //specifications used to locate the content of the meta data xml file as chidren of the passed
        //node specification
        private const String XML_FOLDER_NODE_SPECIFICATION = "ScFolder";
        private const String XML_FILE_NODE_SPECFICATION = "ScFile";
        private const String XML_ATT_NAME = "Name";
        private const String XML_ATT_FILEID = "FileId";
        private const String XML_ATT_RELSERVERPATH = "RelServerPath";
        private const String XML_ATT_FILETYPE = "FileType";
        private String _rootScItemName = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScItemMetaInfoDataReader" /> class. The path provide
        /// th source control and is used to laod the meta data xml if it exit
        /// </summary>
        /// <param name="path">The path.</param>
        public ScItemMetaInfoDataReader(String path, String rootScItemName)
        {
            // _path is inherited from BaseXmlReader and is kept even when the file is missing, so
            // a later save has a target.
            _path = path;
            _rootScItemName = rootScItemName;
            // No file means the collection stays empty instead of throwing.
            if (File.Exists(path))
            {
                Load(path);
            }
        }

        /// <summary>
        /// Gets the sc item resource collection.
        /// </summary>
        /// <value>The sc item resource collection.</value>
        public ScItemCollection ScItemResourceCollection
        {
            get
            {
                return mScItemCollection;
            }
        }

        /// <summary>
        /// load the meta data of the files and the folders of the source control from the xml file present onthe disk
        /// </summary>
        /// <param name="documentElemenetNode">The document element node.</param>
        protected override void LoadModelFromXML(XmlNode documentElemenetNode)
        {           
            // A null document element gives an empty collection, never null.
            ScItemCollection scItemCollection = new ScItemCollection();
            if(documentElemenetNode != null)
            {
                scItemCollection = LoadScItemCollectionModel(documentElemenetNode);
            }
            mScItemCollection = scItemCollection;
        }

        /// <summary>
        /// Load the specification provided in the parameters for the project
        /// </summary>
        /// <param name="scItemNode">specification of the project </param>
        /// <returns>list containing the ScItem specification</returns>
        private ScItemCollection LoadScItemCollectionModel(XmlNode scItemNode)
        {
            //initialize the List to be returned
            ScItemCollection result = new ScItemCollection();

            if(scItemNode != null)
            {
                //from the passed specification
                XmlNodeList scFolderNodeList = scItemNode.SelectNodes(XML_FOLDER_NODE_SPECIFICATION);
                if(scFolderNodeList != null)
                {
                    for(int index = 0; index < scFolderNodeList.Count ; ++index)
                    {
                        // The as cast gives null for non-elements; SelectNodes by name returns
                        // elements, so GetAttribute is reached.
                        XmlElement element = scFolderNodeList[index] as XmlElement;

                        //define the new folder item with the children of the folder item if any are present
                        ScFolderItem scFolderItem = new ScFolderItem();
                        // A missing attribute gives an empty string, not null.
                        scFolderItem.Name = element.GetAttribute(XML_ATT_NAME);
                        scFolderItem.RelServerPath = element.GetAttribute(XML_ATT_RELSERVERPATH);
                        // The children are parsed before the duplicate check, so a dropped
                        // duplicate is still fully parsed.
                        scFolderItem.Children = LoadScItemCollectionModel(element);
                        // The lambda reads RelServerPath of the items already added. These always
                        // come from GetAttribute, so they are not null.
                        if (result.FindIndex(item => item.RelServerPath.Equals(scFolderItem.RelServerPath, StringComparison.InvariantCultureIgnoreCase)) == -1)
                        {                            
                            result.Add(scFolderItem);
                        }
                    }
                }

                //do the same for the files npresent in the xml file
                XmlNodeList scFileNodeList = scItemNode.SelectNodes(XML_FILE_NODE_SPECFICATION);
                if (scFileNodeList != null)
                {
                    for (int index = 0; index < scFileNodeList.Count; ++index)
                    {
                        XmlElement element = scFileNodeList[index] as XmlElement;
                        ScFileItem scFileItem = new ScFileItem();

                        //As this particualr details comes from the torneto xml file, we dont know what the id
                        //will be in the source control sy=stem using which we are going to maintain the comparison
                        //against the xml file. Hence this is just informational
                        scFileItem.FileId = Convert.ToInt32(element.GetAttribute(XML_ATT_FILEID));
                        scFileItem.Name = element.GetAttribute(XML_ATT_NAME);
                        scFileItem.RelServerPath = element.GetAttribute(XML_ATT_RELSERVERPATH);                        
                        scFileItem.FileType = element.GetAttribute(XML_ATT_FILETYPE);
                        // A fresh status each time; the status is not stored in the XML.
                        scFileItem.Status = new ScItemStatus();

                        if (result.FindIndex(item => item.RelServerPath.Equals(scFileItem.RelServerPath, StringComparison.InvariantCultureIgnoreCase)) == -1)
                        {
                            result.Add(scFileItem);
                        }

                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Gets all the content of the mScItemCollection as xml document
        /// </summary>
        /// <returns>The content in for of the Xml document</returns>
        protected override XmlDocument GetModelAsXMLDocument()
        {
            //define the output xml document
            XmlDocument outDoc = new XmlDocument();
            
            //define the xml declaration node and add it to the xml document
            outDoc.AppendChild(outDoc.CreateXmlDeclaration("1.0", "utf-8", null));

            //define the parent node catering to the folders and add it to the xml document


            XmlNode xmlFolderNode = outDoc.CreateNode(XmlNodeType.Element, XML_FOLDER_NODE_SPECIFICATION, null);

            XmlAttribute containerNameAttr = null;
            XmlAttribute relativePathAttr = null;
            // The root always has the name _rootScItemName and the path "/". An empty collection
            // writes a bare ScFolder root with no attributes.
            if (mScItemCollection != null && mScItemCollection.Count > 0)
            {                
                containerNameAttr = outDoc.CreateAttribute(XML_ATT_NAME);
                containerNameAttr.InnerText = _rootScItemName;
                xmlFolderNode.Attributes.Append(containerNameAttr);

                relativePathAttr = outDoc.CreateAttribute(XML_ATT_RELSERVERPATH);
                relativePathAttr.InnerText = "/";
                xmlFolderNode.Attributes.Append(relativePathAttr);

                //call the xml conversion using recursion for every nodes              
                GetScItemModelAsXml(mScItemCollection, xmlFolderNode, outDoc);
            }
            //add the xml node specification to the xml document             
            outDoc.AppendChild(xmlFolderNode);
            // The declaration comes first, then the single root element.
            return outDoc;
        }

        /// <summary>
        /// Gets the sc item model as XML.
        /// </summary>
        /// <param name="scItemCollection">The sc item collection.</param>
        /// <param name="parentXmlNode">The parent XML node.</param>
        /// <param name="doc">The doc.</param>
        private void GetScItemModelAsXml(ScItemCollection scItemCollection, XmlNode parentXmlNode, XmlDocument doc)
        {
            // Declared outside the loop, so an item that is neither a folder nor a file would
            // reuse the previous node.
            XmlNode childXMLNode = null;
            XmlAttribute childXMLAtt = null;
            if(scItemCollection != null)
            {
                for (int nListIndex = 0; nListIndex < scItemCollection.Count ; ++nListIndex)
                {
                    ScItem scItemChild = scItemCollection[nListIndex];
                    // IsFolder decides the branch. The cast must also match, or nothing new is
                    // built.
                    if (scItemChild.IsFolder)
                    {
                        ScFolderItem scFolderItem = scItemChild as ScFolderItem;
                        if (scFolderItem != null)
                        {
                            childXMLNode = doc.CreateNode(XmlNodeType.Element, XML_FOLDER_NODE_SPECIFICATION, null);

                            childXMLAtt = doc.CreateAttribute(XML_ATT_NAME);
                            childXMLAtt.InnerText = scFolderItem.Name;
                            childXMLNode.Attributes.Append(childXMLAtt);
                            childXMLAtt = doc.CreateAttribute(XML_ATT_RELSERVERPATH);
                            childXMLAtt.InnerText = scFolderItem.RelServerPath;
                            childXMLNode.Attributes.Append(childXMLAtt);

                            // The node is filled recursively before it is appended to its parent.
                            GetScItemModelAsXml(scFolderItem.Children, childXMLNode, doc);                            
                        }
                    }
                    else
                    {
                        ScFileItem scFileItem = scItemChild as ScFileItem;
                        if (scFileItem != null)
                        {
                            childXMLNode = doc.CreateNode(XmlNodeType.Element, XML_FILE_NODE_SPECFICATION, null);

                            childXMLAtt = doc.CreateAttribute(XML_ATT_NAME);
                            childXMLAtt.InnerText = scFileItem.Name;
                            childXMLNode.Attributes.Append(childXMLAtt);

                            childXMLAtt = doc.CreateAttribute(XML_ATT_RELSERVERPATH);
                            childXMLAtt.InnerText = scFileItem.RelServerPath;
                            childXMLNode.Attributes.Append(childXMLAtt);

                            childXMLAtt = doc.CreateAttribute(XML_ATT_FILEID);
                            // FileId is written back as decimal text, which the loader's
                            // Convert.ToInt32 reads back.
                            childXMLAtt.InnerText = scFileItem.FileId.ToString();
                            childXMLNode.Attributes.Append(childXMLAtt);

                            childXMLAtt = doc.CreateAttribute(XML_ATT_FILETYPE);
                            childXMLAtt.InnerText = scFileItem.FileType;
                            childXMLNode.Attributes.Append(childXMLAtt);
                        }

                    }

                    if (childXMLNode != null)
                    {
                        parentXmlNode.AppendChild(childXMLNode);
                    }
                }
            }            
        }

        /// <summary>
        /// This method is a helper method to transfer the old scitem collection to the new model 
        /// </summary>
        /// <param name="scItemOldCollection"></param>
        internal void SetOldScItemCollection(ScItemCollection scItemOldCollection)
        {
            // Takes the caller's collection by reference; no copy.
            mScItemCollection = scItemOldCollection;
        }
    }
}

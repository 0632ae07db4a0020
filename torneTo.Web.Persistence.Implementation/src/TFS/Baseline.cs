/*
 * Turns one baseline (a label, its creator, a creation time and a set of work item infos) into an
 * XML string and back. GenerateXml writes a TfsBaseLine root holding a BaseLineLabel element, with
 * CreatedBy and CreatedDate attributes, followed by a WorkItems element with one WI element per
 * work item. PopulateFromXml reads that same shape, and the XmlDocument constructor calls it on
 * the document root. Both directions use the same name constants, so what one writes the other
 * reads. The File* and LatestUpdateDateTime properties report on a source control file that
 * callers attach afterwards through SourceControlFile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class Baseline : IBaseline
    {
        private string mBaseLineLabel;
        private IWorkItemInfoCollection mWorkItemInfos;
        /// <summary>
        /// Starts as an empty string, so a baseline loaded from XML without a CreatedBy attribute
        /// reports "" rather than null.
        /// </summary>
        private string mCreatedBy = string.Empty;
        /// <summary>
        /// Set to UTC time when built from values. After a load it holds the parsed attribute with
        /// Unspecified kind, or stays DateTime.MinValue when the attribute is missing or
        /// unparseable.
        /// </summary>
        private DateTime mCreatedDate;
        /// <summary>
        /// Assigned only through the internal SourceControlFile property and never by either
        /// constructor.
        /// </summary>
        private ISourceControlFile mSourceControlFile;
        /// <summary>
        /// These names are shared by GenerateXml and PopulateFromXml; changing one means XML
        /// written with the old name is no longer read back.
        /// </summary>
        private const string CONST_NODE_TFS_BASELINE            = "TfsBaseLine";
        private const string CONST_NODE_BASELINE_LABEL          = "BaseLineLabel";

        private const string CONST_BASELINE_CREATED_BY_ATT      = "CreatedBy";
        private const string CONST_BASELINE_CREATED_DATE_ATT    = "CreatedDate";

        private const string CONST_NODE_WORKITEMS               = "WorkItems";
        private const string CONST_NODE_WORKITEM                = "WI";
        private const string CONST_NODE_WORKITEM_ID             = "Id";
        private const string CONST_NODE_WORKITEM_REVISION_NUMBER = "RN";
        private const string CONST_NODE_WORKITEM_TITLE           = "Title";
        private const string CONST_NODE_WORKITEM_TYPE           = "Type";
        private const string CONST_NODE_WORKITEM_REV_DATE       = "RevDate";
        private const string CONST_NODE_WORKITEM_STATE          = "State";
        #region internal
        internal Baseline(string baseLineLabel, IWorkItemInfoCollection workItemInfos, string createdBy)
        {
            this.mBaseLineLabel = baseLineLabel;
            this.mWorkItemInfos = workItemInfos;
            this.mCreatedBy = createdBy;
            // Stored as UTC and written out with the invariant culture by
            // GenerateBaseLineLabelXmlNode.
            this.mCreatedDate = DateTime.UtcNow; // create baseline date and time
        }

        // We are not checking versions
        internal Baseline(XmlDocument xmlDocument)
        {
            // For XML produced by GenerateXml, the document element is the TfsBaseLine root whose
            // children PopulateFromXml looks for. An empty document has a null DocumentElement, so
            // the guard there returns and every field keeps its default.
            PopulateFromXml(xmlDocument.DocumentElement);
        }
        #endregion
        #region public
        /// <summary>
        /// Returns InnerXml with no XML declaration; loading that string into an XmlDocument and
        /// passing it to the XmlDocument constructor restores label, creator, date and work items.
        /// </summary>
        public string GenerateXml()
        {
            // create an XML document
            XmlDocument xmlDocument = new XmlDocument();

            // create the baseline element
            XmlNode xmlBaseLine = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_TFS_BASELINE, null);
            xmlDocument.AppendChild(xmlBaseLine);

            // The label element is appended before WorkItems; the reader finds both by name, so
            // this order only affects the text produced.
            GenerateBaseLineLabelXmlNode(xmlDocument, xmlBaseLine);
            GenerateWorkItemsXmlNode(xmlDocument, xmlBaseLine);
            return xmlDocument.InnerXml;
        }

        /// <summary>
        /// Expects the TfsBaseLine element or any node with BaseLineLabel and WorkItems as direct
        /// children, because the relative names passed to SelectSingleNode match children only.
        /// Every early return leaves the current state unchanged.
        /// </summary>
        public void PopulateFromXml(XmlNode xmlDocument)
        {
            if (xmlDocument == null)
            {
                return;
            }
            var baseLineNode = xmlDocument.SelectSingleNode(CONST_NODE_BASELINE_LABEL);
            var workItemsNode = xmlDocument.SelectSingleNode(CONST_NODE_WORKITEMS);

            // Both elements are required; a label without a WorkItems element loads nothing at
            // all, not even the label.
            if ((workItemsNode == null) || (baseLineNode == null)) return;

            // A WorkItems element with no WI children gives an empty list, so the label is still
            // set and the collection is empty.
            var workItemNodeList = workItemsNode.SelectNodes(CONST_NODE_WORKITEM);

            if (workItemNodeList == null) return;

            string baseLineLabel = baseLineNode.InnerText;

            if (baseLineNode.Attributes != null && baseLineNode.Attributes[CONST_BASELINE_CREATED_BY_ATT] != null)
            {
                this.mCreatedBy = baseLineNode.Attributes[CONST_BASELINE_CREATED_BY_ATT].Value;
            }

            if (baseLineNode.Attributes != null && baseLineNode.Attributes[CONST_BASELINE_CREATED_DATE_ATT] != null)
            {
                DateTime createDate;
                // Parsing with the invariant culture matches the format written by
                // GenerateBaseLineLabelXmlNode. If parsing fails, the earlier value of
                // mCreatedDate is kept.
                bool isParsed = DateTime.TryParse(baseLineNode.Attributes[CONST_BASELINE_CREATED_DATE_ATT].Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out createDate);
                if (isParsed)
                {
                    this.mCreatedDate = createDate;
                }
                // Logs both the raw text and the result; when parsing failed, createDate is
                // DateTime.MinValue.
                DebugLogger.LogDebug("Baseline creation time parsed " + isParsed + ": string value: " + baseLineNode.Attributes[CONST_BASELINE_CREATED_DATE_ATT].Value);
                DebugLogger.LogDebug("Baseline creation time parsed " + isParsed + ": " + createDate.ToString(CultureInfo.CurrentCulture));
            }

            List<IWorkItemInfo> workitemInfoList = new List<IWorkItemInfo>();
            foreach (XmlNode workItemNode in workItemNodeList)
            {
                // A fresh WorkItemInfo is made for each WI element, and any child element that is
                // missing leaves that property at WorkItemInfo's default.
                WorkItemInfo workItemInfo = new WorkItemInfo();

                var workItemIdNode = workItemNode.SelectSingleNode(CONST_NODE_WORKITEM_ID);
                if (workItemIdNode != null)
                {
                    // Convert.ToInt32 throws FormatException on empty or non-numeric text and
                    // OverflowException outside the int range. Either exception escapes before the
                    // final assignments, so label and items keep their previous values while
                    // CreatedBy and CreatedDate may already have changed.
                    workItemInfo.WorkItemId = Convert.ToInt32(workItemIdNode.InnerText);
                }

                var revisionNumberNode = workItemNode.SelectSingleNode(CONST_NODE_WORKITEM_REVISION_NUMBER);
                if (revisionNumberNode != null)
                {
                    workItemInfo.RevisionNumber = Convert.ToInt32(revisionNumberNode.InnerText);
                }

                var workTitleNode = workItemNode.SelectSingleNode(CONST_NODE_WORKITEM_TITLE);
                if (workTitleNode != null)
                {
                    workItemInfo.WorkItemTitle = workTitleNode.InnerText;
                }

                var workItemTypeNode = workItemNode.SelectSingleNode(CONST_NODE_WORKITEM_TYPE);
                if (workItemTypeNode != null)
                {
                    workItemInfo.WorkItemType = workItemTypeNode.InnerText;
                }

                var workItemCreatedNode = workItemNode.SelectSingleNode(CONST_NODE_WORKITEM_REV_DATE);
                // A missing or empty element becomes "", so RevisedDate is never null after a
                // load; the writer turns null into an empty element, so both directions agree.
                workItemInfo.RevisedDate = workItemCreatedNode == null || string.IsNullOrEmpty(workItemCreatedNode.InnerText)
                    ? string.Empty
                    : workItemCreatedNode.InnerText;

                var workItemStateNode = workItemNode.SelectSingleNode(CONST_NODE_WORKITEM_STATE);
                workItemInfo.State = workItemStateNode == null || string.IsNullOrEmpty(workItemStateNode.InnerText)
                    ? string.Empty
                    : workItemStateNode.InnerText;

                workitemInfoList.Add(workItemInfo);
            }
            // The label and the collection are assigned only after every WI element has been read,
            // and the collection replaces the previous one instead of merging with it.
            mBaseLineLabel = baseLineLabel;
            mWorkItemInfos = new WorkItemInfoCollection(workitemInfoList);
        }
        #endregion

        #region private
        private void GenerateBaseLineLabelXmlNode(XmlDocument xmlDocument, XmlNode tfsBaseLineNode)
        {
            // Both generators do nothing when given a null document or parent.
            if (tfsBaseLineNode == null || xmlDocument == null) return;

            XmlNode baseLineNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_BASELINE_LABEL, null);
            baseLineNode.InnerText = mBaseLineLabel;

            XmlAttribute createdByAtt = xmlDocument.CreateAttribute(CONST_BASELINE_CREATED_BY_ATT);
            createdByAtt.Value = this.mCreatedBy;
            baseLineNode.Attributes.Append(createdByAtt);

            XmlAttribute createdDateAtt = xmlDocument.CreateAttribute(CONST_BASELINE_CREATED_DATE_ATT);
            // The invariant "G" format carries whole seconds only, so a round trip through XML
            // drops any fraction of a second.
            createdDateAtt.Value = this.mCreatedDate.ToString(CultureInfo.InvariantCulture);
            baseLineNode.Attributes.Append(createdDateAtt);

            tfsBaseLineNode.AppendChild(baseLineNode);
        }

        private void GenerateWorkItemsXmlNode(XmlDocument xmlDocument, XmlNode tfsBaseLineNode)
        {
            if (tfsBaseLineNode == null || xmlDocument == null) return;

            XmlNode workItemsNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_WORKITEMS, null);
            tfsBaseLineNode.AppendChild(workItemsNode);

            // The foreach casts every element to WorkItemInfo, so an IWorkItemInfo of another
            // class throws InvalidCastException; null entries are skipped by the check below.
            foreach (WorkItemInfo workItemInfo in this.mWorkItemInfos)
            {
                if (workItemInfo != null)
                {
                    XmlNode workItemNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_WORKITEM, null);

                    XmlNode workItemIdNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_WORKITEM_ID, null);
                    // Id and revision number are written as digit text that Convert.ToInt32 reads
                    // back in PopulateFromXml.
                    workItemIdNode.InnerText = workItemInfo.WorkItemId.ToString();
                    workItemNode.AppendChild(workItemIdNode);

                    XmlNode workItemRevisionNumberNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_WORKITEM_REVISION_NUMBER, null);
                    workItemRevisionNumberNode.InnerText = workItemInfo.RevisionNumber.ToString();
                    workItemNode.AppendChild(workItemRevisionNumberNode);

                    XmlNode workItemTitleNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_WORKITEM_TITLE, null);
                    workItemTitleNode.InnerText = workItemInfo.WorkItemTitle;
                    workItemNode.AppendChild(workItemTitleNode);

                    XmlNode workItemTypeNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_WORKITEM_TYPE, null);
                    workItemTypeNode.InnerText = workItemInfo.WorkItemType;
                    workItemNode.AppendChild(workItemTypeNode);

                    XmlNode workItemCreatedNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_WORKITEM_REV_DATE, null);
                    // Null is written as an empty element, which PopulateFromXml reads back as "".
                    workItemCreatedNode.InnerText = workItemInfo.RevisedDate ?? string.Empty;
                    workItemNode.AppendChild(workItemCreatedNode);

                    XmlNode workItemStateNode = xmlDocument.CreateNode(XmlNodeType.Element, CONST_NODE_WORKITEM_STATE, null);
                    workItemStateNode.InnerText = workItemInfo.State ?? string.Empty;
                    workItemNode.AppendChild(workItemStateNode);

                    workItemsNode.AppendChild(workItemNode);
                }
            }
        }
        #endregion
        #region properties

        public string BaselineLabel { get { return mBaseLineLabel; } }

        public IWorkItemInfoCollection WorkItemInfos { get { return mWorkItemInfos; } }

        public string CreatedBy { get { return mCreatedBy; } }

        public DateTime CreatedDate { get { return mCreatedDate; } }

        /// <summary>
        /// DateTime.MaxValue stands for "no source control file attached"; LatestUpdateDateTime
        /// uses the same value.
        /// </summary>
        public DateTime FileCreationDateTime
        {
            get
            {
                DateTime createdDate = DateTime.MaxValue;
                if (mSourceControlFile != null)
                {
                    createdDate = mSourceControlFile.FileCreationDateTime;
                }
                return createdDate;
            }
        }

        public string FileCreatedBy
        {
            get
            {
                string createdUser = string.Empty;
                // Checks the property, which returns the same field that is read next.
                if (SourceControlFile != null)
                {
                    createdUser = mSourceControlFile.FileCreatedBy;
                }
                return createdUser;
            }
        }

        public DateTime LatestUpdateDateTime
        {
            get
            {
                DateTime updatedDateTime = DateTime.MaxValue;
                if (mSourceControlFile != null)
                {
                    updatedDateTime = mSourceControlFile.LatestUpdateDateTime;
                }
                return updatedDateTime;
            }
        }

        /// <summary>
        /// Because neither constructor sets it, the File* and LatestUpdateDateTime properties
        /// return their defaults until a caller attaches a file here.
        /// </summary>
        internal ISourceControlFile SourceControlFile { get { return mSourceControlFile; } set { mSourceControlFile = value; } }

        #endregion
    }
}

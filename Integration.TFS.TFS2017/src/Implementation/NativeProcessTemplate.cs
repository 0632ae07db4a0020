/*
 * Answers questions about work item form layouts by running XPath queries over form XML: whether a
 * field appears on a form, a field's label or display name, the order of field controls, and which
 * work item types belong to the hidden category. The form XML comes from a caller-supplied
 * XmlDocument, from the DisplayForm of a matching WorkItemType in the supplied collection, or from
 * NativeProcessTemplateReader. When a REST work item type task is passed in, visibility checks
 * read each type's XmlForm from that task's result instead. Visibility and display-name answers
 * share one dictionary cache, and the hidden type list is kept after the first read that does not
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.Client;
using torneTo.Web.Common;
using WI = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemType;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class NativeProcessTemplate
    {
        private NativeProcessTemplateReader mProcessTemplateReader;
        private List<string> mHiddenTypes;
        private Dictionary<string, object> mPropertiesCache = new Dictionary<string, object>();
        /// <summary>
        /// Null when the first constructor is used; the lookups that scan DisplayForm then skip
        /// that step.
        /// </summary>
        private WorkItemTypeCollection mWorkItemTypeCollection;
        /// <summary>
        /// A non-null task switches CheckIsVisibleField to the REST path; null keeps the XML path.
        /// </summary>
        private Task<List<WI>> mTaskWorkItemTypesRest;
        private List<WI> mWorkItemTypesRest;

        /// <summary>
        /// Blocks on the task the first time it is read and keeps the result, so later reads do not
        /// touch the task. A faulted task makes Wait throw an AggregateException here. It is
        /// reached only from CheckIsVisibleFieldRest, which runs only when the task is non-null.
        /// </summary>
        private List<WI> WorkItemTypesRest
        {
            get
            {
                if (mWorkItemTypesRest == null)
                {
                    if (!mTaskWorkItemTypesRest.IsCompleted)
                    {
                        mTaskWorkItemTypesRest.Wait();
                    }
                    mWorkItemTypesRest = mTaskWorkItemTypesRest.Result;
                }
                return mWorkItemTypesRest;

            }
        }

        /// <summary>
        /// Builds an instance without a type collection or REST task, so every form lookup that
        /// needs XML goes through the reader.
        /// </summary>
        public NativeProcessTemplate(TfsTeamProjectCollection server, string projectUri)
        {
            mProcessTemplateReader = new NativeProcessTemplateReader(server, projectUri);
        }

        /// <summary>
        /// The same collection goes to the reader and is also scanned directly for DisplayForm XML.
        /// </summary>
        public NativeProcessTemplate(TfsTeamProjectCollection server, string projectUri,
            WorkItemTypeCollection workItemTypeDefinitions, Task<List<WI>> taskWorkItemTypesRest = null)
        {
            this.mWorkItemTypeCollection = workItemTypeDefinitions;
            mProcessTemplateReader = new NativeProcessTemplateReader(server, projectUri, workItemTypeDefinitions);
            mTaskWorkItemTypesRest = taskWorkItemTypesRest;
        }

        private const string FILEPATH_WORKITEM_TRACKING_CATEGORIES = @"WorkItem Tracking\categories.xml";
        /// <summary>
        /// Matches only controls under the classic Layout element; the WebLayout variant is a
        /// separate constant.
        /// </summary>
        private const string XPATH_FIELD_SEARCH = "/FORM/Layout//Control[@FieldName='{0}']";
        /// <summary>
        /// Selects a Group that has a Column child holding the control, so the group's own Label
        /// can be read.
        /// </summary>
        private const string XPATH_GROUP_FIELD_SEARCH = "/FORM/Layout//Group[Column/Control[@FieldName='{0}']]";
        /// <summary>
        /// Selects a Tab whose Group contains the control at any depth.
        /// </summary>
        private const string XPATH_TAB_FIELD_SEARCH = "/FORM/Layout//Tab[Group//Control[@FieldName='{0}']]";
        private const string XPATH_CATEGORY_SEARCH = "//CATEGORY[@refname='Microsoft.HiddenCategory']";
        private const string XPATH_WEBLAYOUT_FIELD_SEARCH = "/FORM/WebLayout/Page//Control[@FieldName='{0}']";
        private const string CONST_SEARCH_BY_CONTROL_TAG = "Control";
        private const string ATT_TYPE_XMLNODE_CONTROL = "Type";
        private const string ATT_FIELD_NAME_XMLNODE_CONTROL = "FieldName";
        private const string CONST_HTMLFIELDCONTROL = "HtmlFieldControl";
        private const string ATTR_LABEL_XMLNODE_CONTROL = "Label";
        private const string ATTR_NAME_WORKITEM_TYPE = "name";

        /// <summary>
        /// These suffixes keep the display-name and visibility entries for the same type and XPath
        /// apart in the shared cache.
        /// </summary>
        private const string FIELD_DISPLAY_NAME_SEARCH= @"displayname";
        private const string FIELD_VISIBLE_SEARCH = @"visible";

        /// <summary>
        /// Starts from true and turns false only when a form is searched successfully and has no
        /// Layout control for the field. A NotFound result keeps true and caches it. Any other
        /// status returns true without caching, so the next call searches again.
        /// </summary>
        public bool CheckIsVisibleField(string workItemType, string internalFieldName, XmlDocument xmlDocument = null)
        {
            bool visible = true;
            if (mTaskWorkItemTypesRest != null)
            {
                visible = CheckIsVisibleFieldRest(workItemType, internalFieldName, xmlDocument);
            }
            else
            {
                string xPath = string.Format(XPATH_FIELD_SEARCH, internalFieldName);
                string keyXpath = workItemType.ToLower() + "_" + xPath.ToLower() + "_" + FIELD_VISIBLE_SEARCH;
                if (mPropertiesCache.ContainsKey(keyXpath))
                {
                    // A cached bool prints as "True" or "False", which TryParse reads back.
                    bool.TryParse(mPropertiesCache[keyXpath].ToString(), out visible);
                }
                else
                {
                    // Only a missing document triggers the DisplayForm lookup; a caller-supplied
                    // document is used as is.
                    if (xmlDocument == null)
                    {
                        if (mWorkItemTypeCollection != null)
                        {
                            WorkItemType workItemDefinition = null;
                            foreach (WorkItemType m in mWorkItemTypeCollection)
                            {
                                // Both names are lowercased, so "bug" matches "Bug"; the first
                                // match in the collection wins.
                                if (string.Compare(workItemType.ToLower(), m.Name.ToLower(), StringComparison.CurrentCulture) == 0)
                                {
                                    workItemDefinition = m;
                                    break;
                                }
                            }

                            if (workItemDefinition != null && !string.IsNullOrEmpty(workItemDefinition.DisplayForm))
                            {
                                var workItemDisplayForm = workItemDefinition.DisplayForm;
                                xmlDocument = new XmlDocument();
                                xmlDocument.LoadXml(workItemDisplayForm);
                            }
                        }

                        // Leaving the document null makes GetXmlNodeList fall back to the reader.
                        if (xmlDocument == null)
                        {
                            DebugLogger.LogInfo("check visibility not find from work item definition " + workItemType);
                        }
                    }

                    OperationResult visibleField = GetXmlNodeList(workItemType, xPath, xmlDocument);
                    if (visibleField.OperationStatus == OperationStatusTypes.Success)
                    {
                        var xNodeControl = (XmlNodeList)visibleField.Tag;
                        // Success with zero matching controls means the field is not on the form,
                        // so this yields false and caches it.
                        visible = xNodeControl != null && xNodeControl.Count > 0;

                        if (mPropertiesCache.ContainsKey(keyXpath))
                        {
                            DebugLogger.LogInfo("Key Already exist:  " + keyXpath);
                        }
                        else
                        {
                            mPropertiesCache.Add(keyXpath, visible);
                        }
                    }
                    else if (visibleField.OperationStatus == OperationStatusTypes.NotFound)
                    {
                        if (mPropertiesCache.ContainsKey(keyXpath))
                        {
                            DebugLogger.LogInfo("Key Already exist:  " + keyXpath);
                        }
                        else
                        {
                            mPropertiesCache.Add(keyXpath, visible);
                        }

                    }
                }               
            }
            return visible;
        }

        /// <summary>
        /// Type names are matched exactly and case-sensitively here. An unknown type returns true
        /// without caching. A type with an empty XmlForm caches true.
        /// </summary>
        private bool CheckIsVisibleFieldRest(string workItemType, string internalFieldName, XmlDocument xmlDocument)
        {
            DebugLogger.LogStart("NativeProcessTemplate", "CheckIsVisibleFieldRest");
            bool visible = true;
            string xPath = string.Format(XPATH_FIELD_SEARCH, internalFieldName);
            string keyXpath = workItemType.ToLower() + "_" + xPath.ToLower() + "_" + FIELD_VISIBLE_SEARCH;
            if (mPropertiesCache.ContainsKey(keyXpath))
            {
                bool.TryParse(mPropertiesCache[keyXpath].ToString(), out visible);
                DebugLogger.LogInfo("Key Already exist:  " + keyXpath);
            }
            else
            {
                var workItemTypeObject = WorkItemTypesRest.Find(type => type.Name == workItemType);
                if (workItemTypeObject != null)
                {
                    if (string.IsNullOrEmpty(workItemTypeObject.XmlForm))
                    {
                        DebugLogger.LogDebug("NativeProcessTemplate : workItemTypeObject.XmlForm is null or empty. workitemType is: " + workItemType);
                        if (mPropertiesCache.ContainsKey(keyXpath))
                        {
                            DebugLogger.LogInfo("Key Already exist:  " + keyXpath);
                        }
                        else
                        {
                            mPropertiesCache.Add(keyXpath, visible);
                        }
                    }
                    else
                    {
                        XmlDocument parsedXmlDoc = new XmlDocument();
                        parsedXmlDoc.LoadXml(workItemTypeObject.XmlForm.ToLower());
                        XmlNode formNode = parsedXmlDoc.SelectSingleNode(string.Format(@"//*/control[@fieldname='{0}']", internalFieldName.ToLower()));
                        visible = formNode != null;
                    }

                    // Stores the parsed-form answer; the empty-form branch has already added its
                    // own entry.
                    if (!mPropertiesCache.ContainsKey(keyXpath))
                    {
                        mPropertiesCache.Add(keyXpath, visible);
                    }
                }

            }


            DebugLogger.LogDebug("isVisible: " + visible + " for workitemType: " + workItemType + " for field: " + internalFieldName);
            DebugLogger.LogEnd("NativeProcessTemplate", "CheckIsVisibleFieldRest");
            return visible;
        }

        /// <summary>
        /// Returns field names in document order without duplicates, keeping each first occurrence.
        /// Controls A (HtmlFieldControl), B (FieldControl) and A again give [A] when onlyHtmlFields
        /// is true and [A, B] otherwise. A control needs both Type and FieldName attributes to
        /// count.
        /// </summary>
        public List<string> GetFieldNameOrder(string workItemType, bool onlyHtmlFields, XmlDocument xmlDocument = null)
        {
            var fieldOrder = new List<string>();

            if (mWorkItemTypeCollection != null)
            {
                WorkItemType workItemDefinition = null;
                foreach (WorkItemType m in mWorkItemTypeCollection)
                {
                    if (string.Compare(workItemType.ToLower(), m.Name.ToLower(), StringComparison.CurrentCulture) == 0)
                    {
                        workItemDefinition = m;
                        break;
                    }
                }

                // Unlike CheckIsVisibleField, a matching DisplayForm here replaces a
                // caller-supplied document. There is no reader fallback, so with no document the
                // result is an empty list.
                if (workItemDefinition != null && !string.IsNullOrEmpty(workItemDefinition.DisplayForm))
                {
                    var workItemDisplayForm = workItemDefinition.DisplayForm;
                    xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(workItemDisplayForm);
                }
            }

            if (xmlDocument == null)
            {
                Helper.Log(LogLevel.Debug, "FieldNames not find from work item definition " + workItemType);
            }
            else
            {
                // GetElementsByTagName searches the whole document by exact, case-sensitive name,
                // so both Layout and WebLayout controls are collected.
                XmlNodeList xNodes = xmlDocument.GetElementsByTagName(CONST_SEARCH_BY_CONTROL_TAG);
                if (xNodes != null)
                {
                    foreach (XmlNode node in xNodes)
                    {
                        if (onlyHtmlFields)
                        {
                            if (node.Attributes?[ATT_TYPE_XMLNODE_CONTROL] != null &&
                               node.Attributes[ATT_FIELD_NAME_XMLNODE_CONTROL] != null &&
                               node.Attributes[ATT_TYPE_XMLNODE_CONTROL].Value == CONST_HTMLFIELDCONTROL)
                            {
                                var refName = node.Attributes[ATT_FIELD_NAME_XMLNODE_CONTROL].Value;
                                if (!fieldOrder.Exists(field => field == refName))
                                {
                                    fieldOrder.Add(node.Attributes[ATT_FIELD_NAME_XMLNODE_CONTROL].Value);
                                }
                            }
                        }
                        else
                        {
                            if (node.Attributes?[ATT_TYPE_XMLNODE_CONTROL] != null && node.Attributes[ATT_FIELD_NAME_XMLNODE_CONTROL] != null)
                            {
                                var refName = node.Attributes[ATT_FIELD_NAME_XMLNODE_CONTROL].Value;
                                if (!fieldOrder.Exists(field => field == refName))
                                {
                                    fieldOrder.Add(node.Attributes[ATT_FIELD_NAME_XMLNODE_CONTROL].Value);
                                }
                            }
                        }
                    }
                }
            }

            return fieldOrder;
        }


        /// <summary>
        /// Always queries the reader and never uses a document or the type collection. The answer
        /// is the Label of the first matching Layout control with '&amp;' removed. Success with no
        /// matching nodes caches nothing. NotFound caches an empty string. An exception is logged
        /// and returns an empty string without caching.
        /// </summary>
        public string GetFieldDisplayName(string workItemType, string internalFieldName)
        {
            string displayName = string.Empty;
            string xPath = string.Format(XPATH_FIELD_SEARCH, internalFieldName);
            string keyXpath = workItemType.ToLower() + "_" + xPath.ToLower() + "_" + FIELD_DISPLAY_NAME_SEARCH;
            if (mPropertiesCache.ContainsKey(keyXpath))
            {
                displayName = mPropertiesCache[keyXpath].ToString();

            }
            else
            {
                try
                {
                    OperationResult displayNameList = mProcessTemplateReader.EvaluateXPathInWorkItemType(workItemType, xPath);
                    if (displayNameList.OperationStatus == OperationStatusTypes.Success)
                    {
                        var xNodeControl = (XmlNodeList)displayNameList.Tag;

                        if (xNodeControl != null && xNodeControl.Count > 0)
                        {
                            XmlNode xNode = xNodeControl[0];
                            // A matching control without a Label still caches an empty string, so
                            // the lookup is not repeated.
                            if (xNode.Attributes[ATTR_LABEL_XMLNODE_CONTROL] != null)
                            {
                                displayName = xNode.Attributes[ATTR_LABEL_XMLNODE_CONTROL].Value;

                                displayName = RemoveSpecialCharacterFromWIFieldLabel(displayName);
                            }

                            if (mPropertiesCache.ContainsKey(keyXpath))
                            {
                                DebugLogger.LogInfo("Key Already exist:  " + keyXpath);
                            }
                            else
                            {
                                mPropertiesCache.Add(keyXpath, displayName);
                            }
                        }
                    }
                    else if (displayNameList.OperationStatus == OperationStatusTypes.NotFound)
                    {
                        if (mPropertiesCache.ContainsKey(keyXpath))
                        {
                            DebugLogger.LogInfo("Key Already exist:  " + keyXpath);
                        }
                        else
                        {
                            mPropertiesCache.Add(keyXpath, displayName);
                        }

                    }


                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }
            }

            return displayName;
        }

        /// <summary>
        /// Removes every '&amp;': "&amp;Title" becomes "Title" and "R&amp;&amp;D" becomes "RD".
        /// Null or empty input comes back unchanged.
        /// </summary>
        public string RemoveSpecialCharacterFromWIFieldLabel(string label)
        {
            string labelWithoutSpecialChar = label;
            if (string.IsNullOrEmpty(label) || !label.Contains("&")) return labelWithoutSpecialChar;

            labelWithoutSpecialChar = label.Replace("&", "");

            return labelWithoutSpecialChar;
        }

        /// <summary>
        /// Reads the children of the first Microsoft.HiddenCategory element in categories.xml and
        /// collects their name attributes. The list is cached after any pass that does not throw,
        /// including an empty one. Both paths return a new array, so callers cannot change the
        /// cached list.
        /// </summary>
        public string[] GetHiddenWorkItemTypes()
        {
            if (mHiddenTypes != null) return mHiddenTypes.ToArray();

            List<string> hiddenTypes = new List<string>();

            XmlNodeList children = null;
            XmlAttribute nameAttribute = null;

            try
            {
                XmlNodeList categories = mProcessTemplateReader.EvaluateXPath(FILEPATH_WORKITEM_TRACKING_CATEGORIES, XPATH_CATEGORY_SEARCH);
                if (categories != null && categories.Count > 0)
                {
                    children = categories[0].ChildNodes;
                    for (int i = 0; i < children.Count; i++)
                    {
                        // Children without a name attribute are skipped.
                        nameAttribute = children[i].Attributes[ATTR_NAME_WORKITEM_TYPE];
                        if (nameAttribute != null)
                        {
                            hiddenTypes.Add(nameAttribute.Value);
                        }
                    }
                }

                // storing hidden types in case multiple calls are being made
                mHiddenTypes = new List<string>(hiddenTypes);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return hiddenTypes.ToArray();
        }

        

        /// <summary>
        /// Reports false when there is no reader; otherwise defers to the reader's flag.
        /// </summary>
        public bool IsProcessTemplateLoaded
        {
            get
            {
                bool isLoaded = false;
                if (mProcessTemplateReader != null)
                {
                    isLoaded = mProcessTemplateReader.IsProcessTemplateLoaded;
                }
                return isLoaded;
            }
        }

        /// <summary>
        /// Prefers the WebLayout page control's label and falls back to the classic Layout control.
        /// Because checkParent is true, a control without its own Label takes its parent element's
        /// Label. '&amp;' is then stripped, so a parent Label "&amp;Details" yields "Details".
        /// Errors are logged and give an empty string.
        /// </summary>
        public string GetLabelOfField(string workItemType, string name, XmlDocument xmlDocument = null)
        {
            string label = string.Empty;

            string xpathFieldSearch = string.Format(XPATH_FIELD_SEARCH, name);
            string xpathFieldSearchWebLayout = string.Format(XPATH_WEBLAYOUT_FIELD_SEARCH, name);
            try
            {
                label = EvaluateXpath(workItemType, xpathFieldSearchWebLayout, ATTR_LABEL_XMLNODE_CONTROL, true, xmlDocument);

                if (string.IsNullOrEmpty(label))
                {
                    label = EvaluateXpath(workItemType, xpathFieldSearch, ATTR_LABEL_XMLNODE_CONTROL, true, xmlDocument);
                 
                }
                label = RemoveSpecialCharacterFromWIFieldLabel(label);

            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }


            return label;
        }

        /// <summary>
        /// Tries the enclosing Group's label first, then the enclosing Tab's. With checkParent set,
        /// an unlabelled Group or Tab falls back to its own parent's Label.
        /// </summary>
        public string GetLabelOfFieldByParentTag(string workItemType, string name, XmlDocument xmlDocument = null)
        {
            string label = string.Empty;

            string xpathGroupFieldSearch = string.Format(XPATH_GROUP_FIELD_SEARCH, name);
            string xpathTabFieldSearch = string.Format(XPATH_TAB_FIELD_SEARCH, name);
            try
            {
                label = EvaluateXpath(workItemType, xpathGroupFieldSearch, ATTR_LABEL_XMLNODE_CONTROL, true, xmlDocument);

                if (string.IsNullOrEmpty(label))
                {
                    label = EvaluateXpath(workItemType, xpathTabFieldSearch, ATTR_LABEL_XMLNODE_CONTROL, true, xmlDocument);

                }
                label = RemoveSpecialCharacterFromWIFieldLabel(label);
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return label;
        }
        /// <summary>
        /// A supplied document is searched directly; otherwise the reader resolves the type's form
        /// and can report NotFound or another non-success status.
        /// </summary>
        private OperationResult GetXmlNodeList(string workItemType, string xpath, XmlDocument xmlDocument)
        {

            if (xmlDocument == null)
            {
                return mProcessTemplateReader.EvaluateXPathInWorkItemType(workItemType, xpath); ;
            }

            // A caller-supplied document always yields Success, even when nothing matches;
            // Failed comes only from the reader.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success, xmlDocument.SelectNodes(xpath));
            return operationResult;
        }

        /// <summary>
        /// The label argument names the attribute to read. Only the first matching node is used.
        /// Its attribute wins if non-empty; otherwise, when checkParent is set, the parent's
        /// attribute is used. Any other status, no match or missing attributes yield an empty
        /// string, which callers treat as "try the next XPath".
        /// </summary>
        private string EvaluateXpath(string workItemType, string xpath, string label, bool checkParent = false, XmlDocument xmlDocument = null)
        {
            OperationResult labelList = GetXmlNodeList(workItemType, xpath, xmlDocument);
            if (labelList.OperationStatus == OperationStatusTypes.Success)
            {
                var xNodeControl = (XmlNodeList)labelList.Tag;
                if (xNodeControl != null && xNodeControl.Count > 0)
                {
                    XmlNode xNode = xNodeControl[0];
                    if (xNode.Attributes[label] != null && !string.IsNullOrEmpty(xNode.Attributes[label].Value))
                    {
                        var displayNameFromLabel = xNode.Attributes[label].Value;
                        return displayNameFromLabel;
                    }
                    else if (checkParent)
                    {
                        XmlNode parentNode = xNode.ParentNode;
                        if (parentNode != null && parentNode.Attributes != null && parentNode.Attributes.Count > 0 && parentNode.Attributes[label] != null && parentNode.Attributes[label].Value != null && !string.IsNullOrEmpty(parentNode.Attributes[label].Value))
                        {
                            var displayNameFromParentLabel = parentNode.Attributes[label].Value;
                            return displayNameFromParentLabel;
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}

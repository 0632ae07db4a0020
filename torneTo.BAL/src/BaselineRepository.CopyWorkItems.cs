/*
 * Copies work items from the project behind mPersistenceServer into a target project and recreates
 * their links. CopyWorkItemToTargetProject creates an element of the same type on the target
 * server, fills it through CopyFields from a link-free copy of the source (or from the source
 * itself), then runs ValidateFields on the new element. CopyFields loads the general settings once
 * per item and consults CheckReadOnlyFieldsFromSetting and SetDefaultAreaIterationPath for each
 * field. Link creation runs in separate methods that take the new elements: one links a copy back
 * to its source, one rebuilds links between copied items through a source-id map, and one hangs
 * children under a parent. Callers pass in StringBuilders that collect a running log and a
 * user-facing summary across calls, so their contents accumulate rather than reset.
 */
using Aspose.Words.Drawing;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using SFUtility;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.XPath;
namespace torneTo.BAL
{
    public partial class BaselineRepository : IBaselineRepository, IDisposable, IIndexableMongoMeta
    {
        /// <summary>
        /// Reports whether a baseline of the given name exists in the active root directory of
        /// mBaselineSourceControl. The name is passed without extension and ".baseline" is
        /// appended, so "Release" is looked up as "Release.baseline". Callers that already add the
        /// extension would end up checking "Release.baseline.baseline".
        /// </summary>
        public bool IsFileExistsOnServer(string fileName)
        {
            fileName = fileName + ".baseline";
            return ((ISourceControl)mBaselineSourceControl).ActiveRootDirectory.IsServerItem(fileName, true, false);
        }

        /// <summary>
        /// creates link with source item
        /// </summary>
        /// <param name="linkedItemTypeToCopy"></param>
        /// <param name="linkComments"></param>
        /// <param name="targetProjectPersistanceServer"></param>
        /// <param name="newWorkItem"></param>
        /// <param name="srcWorkItem"></param>
        /// <param name="sbLog"></param>
        /// <param name="copyWorkItemsSummary"></param>
        private void CreateLinkWithSourceItem(string linkedItemTypeToCopy, string linkComments, IPersistenceServer targetProjectPersistanceServer,
           IServerElement newWorkItem, IServerElement srcWorkItem,
           StringBuilder sbLog, StringBuilder copyWorkItemsSummary)
        {
            // A link back to the source item is only attempted when both projects sit on the same
            // server. The server part is the "SetServerUri" setting cut just before its last "//".
            // For example, "a//b//c" becomes "a//b". A value with no "//" makes LastIndexOf return
            // -1, and Substring then throws.
            var targetServerSettings = Convert.ToString(targetProjectPersistanceServer.ServerSettings.Settings["SetServerUri"]);
            var targetServer = targetServerSettings.Substring(0, targetServerSettings.LastIndexOf("//", StringComparison.CurrentCulture));
            var sourceServerSettings = Convert.ToString(mPersistenceServer.ServerSettings.Settings["SetServerUri"]);
            var sourceServer = sourceServerSettings.Substring(0, sourceServerSettings.LastIndexOf("//", StringComparison.CurrentCulture));
            bool isSameServer = string.CompareOrdinal(targetServer, sourceServer) == 0;
            // Child and parent link types are left out here because hierarchy links are built
            // separately by CreateLinksToParentWorkItem. A null or empty link type means no link
            // to the source is wanted.
            if (isSameServer && !string.IsNullOrEmpty(linkedItemTypeToCopy)
                && linkedItemTypeToCopy != CHILD_LINK_NAME && linkedItemTypeToCopy != PARENT_LINK_NAME)
            {
                // The link is added on newWorkItem and points at the source item's Id. Only the
                // link operation's status is checked here; this method does not save the new item.
                if (newWorkItem.Links.AddLinkedWorkItem(srcWorkItem.Id, linkedItemTypeToCopy, linkComments).OperationStatus ==
                    OperationStatusTypes.Success)
                {
                    sbLog.Append(string.Format("'{0}' link is created with source item", linkedItemTypeToCopy));
                }
                else
                {
                    sbLog.Append(string.Format("'{0}' link is not created with source item", linkedItemTypeToCopy));
                    // The summary line is appended only if the same text is not already in it.
                    // When one invalid link type fails for many items in a run, the summary
                    // therefore shows it once, while sbLog records every failure.
                    if (!copyWorkItemsSummary.ToString().Contains("'" + linkedItemTypeToCopy + "' " + "Selected link type is not valid"))
                    {
                        copyWorkItemsSummary.Append(string.Format("'{0}' " + "Selected link type is not valid",
                       linkedItemTypeToCopy));
                    }
                }
            }
        }

        /// <summary>
        /// create links between workItems
        /// </summary>
        /// <param name="sourceVsTargetWorkItems"></param>
        /// <param name="sourceWorkItemIdsWithLinks"></param>
        /// <param name="linkedItemTypeToCopy"></param>
        /// <param name="sbLog"></param>
        private void CreateLinkBetweenWorkItems(Dictionary<int, IServerElement> sourceVsTargetWorkItems,
            Dictionary<int, List<IServerElementLink>> sourceWorkItemIdsWithLinks, string linkedItemTypeToCopy,
            System.Text.StringBuilder sbLog, DateTime opennedBaselineCreationTime)
        {
            DebugLogger.LogDebug("BaselineRepository.CreateLinkBetweenWorkItems::Start");
            // The keys of sourceWorkItemIdsWithLinks are source ids. Each value lists the links
            // that item had in the source project. Both ends of a link are translated to their
            // copies through sourceVsTargetWorkItems.
            foreach (var item in sourceWorkItemIdsWithLinks)
            {
                var sourceParentWorkItemId = item.Key;
                var linkedItemsList = item.Value;
                IServerElement sourceParentWorkItem = null;
                IServerElement linkedToWorkItem = null;
                // A source id that was not copied has no entry in the map, so its links are
                // skipped entirely.
                if (sourceVsTargetWorkItems.ContainsKey(sourceParentWorkItemId))
                {
                    sourceParentWorkItem = sourceVsTargetWorkItems[sourceParentWorkItemId];
                }
                if (sourceParentWorkItem != null)
                {
                    for (int index = 0; index < linkedItemsList.Count; ++index)
                    {
                        IServerElementLink itemLink = linkedItemsList[index];
                        if (itemLink != null)
                        {
                            linkedToWorkItem = null;
                            // A link is rebuilt only when its target was copied in the same run.
                            // Links to items outside the copied set are dropped, not pointed back
                            // at the original.
                            if (sourceVsTargetWorkItems.ContainsKey(itemLink.TargetId))
                            {
                                linkedToWorkItem = sourceVsTargetWorkItems[itemLink.TargetId];
                            }
                            if (linkedToWorkItem != null && linkedToWorkItem != null)
                            {
                                // The copy is refreshed before each link check. That way, links
                                // saved for earlier entries in this loop, or by other callers, are
                                // seen by the duplicate scan below.
                                sourceParentWorkItem.SyncToLatest();

                                //Check if links are already present
                                bool addLink = true;

                                // The scan stops at the first related link that already points at
                                // the copied target with a ReverseName equal to this link's name,
                                // and the link is then not added. When no related link matches,
                                // addLink stays true.
                                for (int linkIndex = 0; linkIndex < sourceParentWorkItem.Links.Count; linkIndex++)
                                {
                                    IServerElementRelatedLink serverElementRelatedLink =
                                        sourceParentWorkItem.Links[linkIndex] as IServerElementRelatedLink;
                                    if (serverElementRelatedLink != null)
                                    {
                                        addLink = !(serverElementRelatedLink.RelatedWorkItemId == linkedToWorkItem.Id
                                                    && serverElementRelatedLink.ReverseName == itemLink.Name);
                                        if (!addLink)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (addLink)
                                {
                                    // The copy is saved right after each added link, whatever the
                                    // add returned. A failed add is not written to sbLog. The log
                                    // entry uses the link type the caller passed in, not
                                    // itemLink.Name.
                                    OperationResult operationResult = sourceParentWorkItem.Links.AddLinkedWorkItem(linkedToWorkItem.Id, itemLink.Name, itemLink.Comment);
                                    sourceParentWorkItem.Save(true);
                                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        sbLog.Append(string.Format("'{0}' link is created between '{1}'  '{2}'",
                                            linkedItemTypeToCopy, sourceParentWorkItem.Title, linkedToWorkItem.Title));
                                    }
                                }
                            }
                        }

                    }
                }
            }
            DebugLogger.LogDebug("BaselineRepository.CreateLinkBetweenWorkItems::End");
        }

        /// <summary>
        /// Creates links to parent work items
        /// </summary>
        /// <param name="serverElements"></param>
        /// <param name="parentElementCollection"></param>
        /// <param name="sbLog"></param>
        private void CreateLinksToParentWorkItem(IServerElementBase[] serverElements, IServerElementBase[] parentElementCollection, System.Text.StringBuilder sbLog)
        {
            DebugLogger.LogDebug("BaselineRepository.CreateLinksToParentWorkItem::Start");
            try
            {
                // Every element in serverElements becomes a child of the first element of
                // parentElementCollection; the other parents are ignored. An empty parent array
                // throws on the first pass, which lands in the catch below and stops the loop.
                for (int index = 0; index < serverElements.Length; ++index)
                {
                    IServerElement childWorkItem = serverElements[index] as IServerElement;
                    IServerElement parentWorkItem = parentElementCollection[0] as IServerElement;
                    if (childWorkItem != null && parentWorkItem != null)
                    {
                        parentWorkItem.SyncToLatest();
                        //Check if links are already present
                        bool addLink = true;
                        // Unlike the check in CreateLinkBetweenWorkItems, any related link from
                        // the parent to this child blocks a new one, whatever its name. A child
                        // that is already linked in some other way therefore gets no child link.
                        for (int linkIndex = 0; linkIndex < parentWorkItem.Links.Count; linkIndex++)
                        {
                            IServerElementRelatedLink serverElementRelatedLink = parentWorkItem.Links[linkIndex] as IServerElementRelatedLink;
                            if (serverElementRelatedLink != null)
                            {
                                addLink = !(serverElementRelatedLink.RelatedWorkItemId == childWorkItem.Id);
                                if (!addLink)
                                {
                                    break;
                                }
                            }
                        }
                        if (addLink)
                        {
                            // The link is added on the parent with CHILD_LINK_NAME and an empty
                            // comment, and the parent is saved once per child.
                            OperationResult operationResult = parentWorkItem.Links.AddLinkedWorkItem(childWorkItem.Id, CHILD_LINK_NAME, "");
                            parentWorkItem.Save(true);
                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                sbLog.Append(string.Format("'{0}' link is created between '{1}'  '{2}'",
                                    CHILD_LINK_NAME, parentWorkItem.Title, childWorkItem.Title));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("Error in creating links to parent workItem, exception occurs" + ex.Message);
            }
            DebugLogger.LogDebug("BaselineRepository.CreateLinksToParentWorkItem::End");
        }

        private OperationResult CopyWorkItemToTargetProject(IServerElement srcWorkItem, IPersistenceServer targetProjectPersistanceServer,
            string prefix, string postfix, StringBuilder sbLog, StringBuilder copyWorkItemSummary, StringBuilder copyFieldsSummary, string accessTokenKey,
            string tagsFieldValue, bool isReuseBaseline = false, string areaPath = null, string iterationPath = null, WrapperCollection<ISCNode> areaNodes = null, WrapperCollection<ISCNode> iterationNodes = null)
        {
            DebugLogger.LogDebug("BaselineRepository.CopyWorkItemToTargetProject::Start");
            // Starts as Failed so that every path out of the try returns an explicit status.
            // Success carries the new element in Tag; failure from an exception carries the
            // exception.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                DebugLogger.LogDebug("SrcWorkItem.Type" + srcWorkItem.Type);
                DebugLogger.LogDebug("SrcWorkItem.ID" + srcWorkItem.Id);
                DebugLogger.LogDebug("SrcWorkItem.Title" + srcWorkItem.Title);
                DebugLogger.LogDebug("SrcWorkItem.Rev" + srcWorkItem.Rev);
                if (targetProjectPersistanceServer == null)
                {
                    DebugLogger.LogDebug("TargetProjectPersistanceServer is null");
                }
                if (targetProjectPersistanceServer.ServerElements == null)
                {
                    DebugLogger.LogDebug("TargetProjectPersistanceServer.ServerElements is null");
                }
                else
                {
                    DebugLogger.LogDebug("TargetProjectPersistanceServer.ServerElements.Count=" + targetProjectPersistanceServer.ServerElements.Count);
                }
                // The link-free copy is taken before the target element is created. Its field
                // values become the primary source in CopyFields, with srcWorkItem as fallback for
                // fields the copy leaves empty.
                OperationResult defaultCopyResult = srcWorkItem.CopyWithoutLinks();

                IServerElement defaultWorkItem = null;
                // The new element is created on the target server with the source item's type
                // name. If the target project has no such type, the create fails, and the else
                // branch records the item's id, revision and type in the summary.
                OperationResult setResult = targetProjectPersistanceServer.ServerElements.Create(srcWorkItem.Type);
                if (setResult.OperationStatus == OperationStatusTypes.Success)
                {
                    DebugLogger.LogDebug("Work Item Creation With particular type is success");

                    IServerElement newWorkItem = setResult.Tag as IServerElement;

                    if (newWorkItem == null)
                    {
                        DebugLogger.LogDebug("NewServerElement is null");
                    }
                    else
                    {
                        DebugLogger.LogDebug("NewServerElement" + newWorkItem.Id);
                    }
                    sbLog.Append(string.Format("{0} created", newWorkItem.Title));
                    // The collection id comes from the source server's settings, not the target's.
                    // CopyFields uses it to find the read-only field configuration.
                    string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                    if (defaultCopyResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        DebugLogger.LogDebug("Default copy of work item is created successfully.");
                        defaultWorkItem = defaultCopyResult.Tag as IServerElement;
                        // The default copy serves as defaultWorkItem and is where field values and
                        // the title come from. srcWorkItem is only read for fields the default
                        // copy has empty.
                        CopyFields(collectionId, defaultWorkItem, srcWorkItem, targetProjectPersistanceServer, newWorkItem,
                        sbLog, prefix, postfix, copyFieldsSummary, accessTokenKey, tagsFieldValue, isReuseBaseline, areaPath, iterationPath, areaNodes, iterationNodes);
                    }
                    else
                    {
                        DebugLogger.LogDebug("Default copy of work item is not created successfully. Old logic of copy field is used.");
                        // Without a default copy, the source item fills both roles, so each field
                        // is read straight from it.
                        CopyFields(collectionId, srcWorkItem, srcWorkItem, targetProjectPersistanceServer, newWorkItem,
                        sbLog, prefix, postfix, copyFieldsSummary, accessTokenKey, tagsFieldValue, isReuseBaseline, areaPath, iterationPath, areaNodes, iterationNodes);
                    }




                    // Validation runs after all fields are copied. Any value the target rejects is
                    // replaced with a first allowed value or blank instead of failing the item.
                    ValidateFields(newWorkItem, sbLog);
                    sbLog.Append(string.Format("{0} saved", newWorkItem.Title));
                    result = new OperationResult(OperationStatusTypes.Success, newWorkItem);
                }
                else
                {
                    DebugLogger.LogDebug("Work Item Creation With particulat type is failed");
                    copyWorkItemSummary.AppendLine("Work Item Id: " + srcWorkItem.Id + ", Revision: " + srcWorkItem.Rev + ", Work Item Type: " + srcWorkItem.Type);
                    result = new OperationResult(OperationStatusTypes.Failed);
                }

            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogDebug("BaselineRepository.CopyWorkItemToTargetProject::End");
            return result;
        }


        /// <summary>
        /// Asks the element which fields are invalid and overwrites each one so that validation can
        /// pass. A field with an allowed-values list gets the list's first entry; for example,
        /// allowed values "New" and "Active" give "New". A field with an empty list, or with no
        /// list, is set to an empty string. Each replacement is logged to sbLog.
        /// </summary>
        public static void ValidateFields(IServerElement newWorkItem, StringBuilder sbLog)
        {
            DebugLogger.LogDebug("BaselineRepository.ValidateFields::Start");
            // Validate's result is read as an IList so that it can be walked by index. An empty
            // list means every field is valid, and nothing is changed.
            IList<IServerElementProperty> invalidFields = newWorkItem.Validate() as IList<IServerElementProperty>;
            if (invalidFields.Count > 0)
            {
                IServerElementProperty field = null;
                DebugLogger.LogInfo("work item ID: " + newWorkItem.Id);
                for (int index = 0; index < invalidFields.Count; ++index)
                {
                    field = invalidFields[index];
                    if (field != null)
                    {
                        DebugLogger.LogInfo("read-only field reference name: " + field.ReferenceName + "field name: " + field.Name + "field value: " + field.Value);
                        if (field.HasAllowedValuesList)
                        {
                            field.Value = field.AllowedValues != null && field.AllowedValues.Count > 0 ? (field.AllowedValues as List<string>)[0] : string.Empty;
                        }
                        else
                        {
                            field.Value = string.Empty;
                        }
                        sbLog.Append(string.Format("'{0}' Field invalid has replaced with {1}", field.Name, field.Value));
                    }
                }
            }
            DebugLogger.LogDebug("BaselineRepository.ValidateFields::End");
        }

        private static void CopyFields(string collectionId, IServerElement defaultWorkItem, IServerElement srcWorkItem, IPersistenceServer
            targetProjectPersistanceServer, IServerElement newWorkItem, StringBuilder sbLog, string prefix, string postfix, StringBuilder copyFieldSumary,
            string accessTokenKey, string tagsFieldValue, bool isReuseBaseline = false, string areaPath = null, string iterationPath = null, WrapperCollection<ISCNode> areaRootNodes = null,
            WrapperCollection<ISCNode> iterationNodes = null)
        {
            DebugLogger.LogDebug("BaselineRepository.CopyFields::Start");
            string cpyFldName = string.Empty;
            // The team field is set before the copy loop. A team field that also appears among the
            // copied fields can therefore be overwritten by the loop.
            targetProjectPersistanceServer.SetTeamFieldValue(newWorkItem);
            // Settings are read once per item here. The read-only check inside the loop reuses
            // them rather than reloading them for every field.
            GeneralSettings generalSettings = GetGeneralSettings(collectionId);
            // The loop walks the fields of defaultWorkItem, not of the target item. Target fields
            // with no counterpart in the default copy keep whatever the create step gave them.
            for (int fldIndex = 0; fldIndex < defaultWorkItem.Properties.Count; fldIndex++)
            {
                try
                {
                    var defaultField = defaultWorkItem.Properties[fldIndex];

                    if (defaultField == null)
                    {
                        continue;
                    }
                    // A field is matched to the target by display Name here, but read and written
                    // by ReferenceName below.
                    if (!newWorkItem.Properties.Contains(defaultField.Name))
                    {
                        // The header is written only when the summary is still empty. It appears
                        // once at the top of a builder shared across many items, and not at all if
                        // the caller's builder already has content.
                        if (copyFieldSumary.Length == 0)
                        {
                            copyFieldSumary.AppendLine();
                            if (isReuseBaseline)
                            {
                                copyFieldSumary.AppendLine("Unable to reuse following fields of following work items.");
                            }
                            else
                            {
                                copyFieldSumary.AppendLine("Unable to copy following fields of following work items.");
                            }
                        }
                        copyFieldSumary.AppendLine("Field Name: " + defaultField.Name + " of Work Item ID: " + defaultField.Id + " is not available in target project work item.");
                        continue;
                    }
                    // Fields the target item marks as not editable are skipped without any summary
                    // line.
                    if (!newWorkItem.Properties[defaultField.ReferenceName].IsEditable)
                    {
                        continue;
                    }
                    cpyFldName = defaultField.Name;

                    // Area and iteration paths are never copied verbatim. An explicit path from
                    // the caller wins. Otherwise the source path is matched against the target
                    // project's nodes, and when no match is found the target keeps its own
                    // default.
                    if (defaultField.ReferenceName == "System.AreaPath")
                    {
                        if (!string.IsNullOrEmpty(areaPath))
                        {
                            newWorkItem.Properties[defaultField.ReferenceName].Value = areaPath;
                        }
                        else
                        {
                            string areaPathResult = SetDefaultAreaIterationPath(defaultField, areaRootNodes);
                            if (!string.IsNullOrEmpty(areaPathResult))
                            {
                                newWorkItem.Properties[defaultField.ReferenceName].Value = areaPathResult;
                            }
                        }
                    }
                    else if (defaultField.ReferenceName == "System.IterationPath")
                    {
                        if (!string.IsNullOrEmpty(iterationPath))
                        {
                            newWorkItem.Properties[defaultField.ReferenceName].Value = iterationPath;
                        }
                        else
                        {
                            string iterationPathResult = SetDefaultAreaIterationPath(defaultField, iterationNodes);
                            if (!string.IsNullOrEmpty(iterationPathResult))
                            {
                                newWorkItem.Properties[defaultField.ReferenceName].Value = iterationPathResult;
                            }
                        }
                    }
                    else if (defaultField.ReferenceName == "System.Tags")
                    {
                        string destTagValue = Convert.ToString(defaultField.Value);
                        if (!string.IsNullOrEmpty(tagsFieldValue))
                        {
                            // The caller's tag is put in front of the source tags with a ";"
                            // separator. For example, tagsFieldValue "Reused" and source tags "A;
                            // B" give "Reused;A; B". Source tags are copied unchanged when no tag
                            // is given.
                            destTagValue = destTagValue.Insert(0, tagsFieldValue + ";");

                        }
                        newWorkItem.Properties[defaultField.ReferenceName].Value = destTagValue;
                    }
                    else if (string.Compare(defaultField.ReferenceName, "System.CreatedBy", StringComparison.CurrentCulture) != 0
                        && string.Compare(defaultField.ReferenceName, "System.CreatedDate", StringComparison.CurrentCulture) != 0
                        && string.Compare(defaultField.ReferenceName, "System.ChangedDate", StringComparison.CurrentCulture) != 0
                        && string.Compare(defaultField.ReferenceName, "System.ChangedBy", StringComparison.CurrentCulture) != 0
                        && !CheckReadOnlyFieldsFromSetting(generalSettings, defaultField, newWorkItem))
                    {
                        // A null or empty value in the default copy falls back to the source
                        // item's value under the same reference name. If the source lacks that
                        // field, the target keeps its default.
                        if (defaultField.Value != null && !string.IsNullOrEmpty(Convert.ToString(defaultField.Value)))
                        {
                            newWorkItem.Properties[defaultField.ReferenceName].Value = defaultField.Value;
                        }
                        else if (srcWorkItem.Properties.Contains(defaultField.ReferenceName))
                        {
                            object sourceFldValue = srcWorkItem.Properties[defaultField.ReferenceName].Value;
                            newWorkItem.Properties[defaultField.ReferenceName].Value = sourceFldValue;
                        }
                    }
                    // The log entry reads the target value back by display Name after the write,
                    // so it shows what the target actually holds.
                    sbLog.Append(string.Format("'{0}' copied with '{1}", defaultField.Name, newWorkItem.Properties[defaultField.Name].Value));
                }
                catch (Exception ex)
                {
                    copyFieldSumary.AppendLine("Field Name: " + cpyFldName + " is not copied in target project work item.");
                    sbLog.Append(string.Format("Failed to copy '{0}'", cpyFldName));

                    DebugLogger.LogError(ex);
                    DebugLogger.LogError(copyFieldSumary);
                    DebugLogger.LogError(sbLog);
                }
            }
            // The title is set after the loop, so it overrides any title value copied there. It is
            // built from the default copy's title together with the caller's prefix and postfix.
            string srcTitle = defaultWorkItem.Title;
            newWorkItem.Title = BalCommonUtility.DecideWorkItemTitle(prefix, postfix, srcTitle);
            DebugLogger.LogDebug("BaselineRepository.CopyFields::End");
        }

        /// <summary>
        /// Checks whether the field is configured as read-only for the work item type.
        /// </summary>
        /// <param name="generalSettings"></param>
        /// <param name="defaultField"></param>
        /// <param name="newWorkItem"></param>
        /// <returns> bool value to indicate whether item present in settings</returns>
        private static bool CheckReadOnlyFieldsFromSetting(GeneralSettings generalSettings, IServerElementProperty defaultField,
            IServerElement newWorkItem)
        {
            DebugLogger.LogStart(nameof(BaselineRepository), nameof(CheckReadOnlyFieldsFromSetting));
            bool isItemMatched = false;

            try
            {
                if (generalSettings != null && generalSettings.WorkitemReadonlyFields != null && generalSettings.WorkitemReadonlyFields.ConfigField != null
                    && generalSettings.WorkitemReadonlyFields.ConfigField.Count > 0)
                {
                    // ForEach visits every configured entry even after a match. Once set,
                    // isItemMatched is never reset to false.
                    generalSettings.WorkitemReadonlyFields.ConfigField.ForEach(field =>
                    {
                        if (String.Compare(field.Name, defaultField.Name, StringComparison.CurrentCulture) == 0
                    && field.Others != null
                    && field.Others.Count > 0)
                        {
                            if (field.Others.Find(o => String.Compare(o.Value, newWorkItem.Type, StringComparison.CurrentCulture) == 0) != null
                                || field.Others.Find(o => String.Compare(o.Value, CONST_WORKITEM_TYPE_ANY, StringComparison.CurrentCulture) == 0) != null)
                            {
                                isItemMatched = true;
                            }
                        }

                    });
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(BaselineRepository), nameof(CheckReadOnlyFieldsFromSetting));
            return isItemMatched;
        }

        /// <summary>
        /// Gets the configured read-only fields that are named in the exception message.
        /// </summary>
        /// <param name="generalSettings"></param>
        /// <param name="exceptionMessage"></param>
        /// <param name="newWorkItem"></param>
        /// <returns> names of the matching read-only fields</returns>
        private static List<string> CheckReadOnlyFieldsForMessage(GeneralSettings generalSettings, string exceptionMessage,
            IServerElement newWorkItem)
        {
            DebugLogger.LogStart(nameof(BaselineRepository), nameof(CheckReadOnlyFieldsForMessage));
            List<string> readOnlyFields = new List<string>();
            try
            {
                if (generalSettings != null && generalSettings.WorkitemReadonlyFields != null && generalSettings.WorkitemReadonlyFields.ConfigField != null
                    && generalSettings.WorkitemReadonlyFields.ConfigField.Count > 0)
                {
                    generalSettings.WorkitemReadonlyFields.ConfigField.ForEach(field =>
                    {
                        // Matching is a case-insensitive substring test. A configured name such as
                        // "State" also matches a message mentioning "Statement". An entry listed
                        // twice adds its name twice.
                        if (exceptionMessage.ToLower().Contains(field.Name.ToLower())
                    && field.Others != null
                    && field.Others.Count > 0)
                        {
                            if (field.Others.Find(o => String.Compare(o.Value, newWorkItem.Type, StringComparison.CurrentCulture) == 0) != null
                                || field.Others.Find(o => String.Compare(o.Value, CONST_WORKITEM_TYPE_ANY, StringComparison.CurrentCulture) == 0) != null)
                            {
                                readOnlyFields.Add(field.Name);
                            }
                        }

                    });
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(BaselineRepository), nameof(CheckReadOnlyFieldsForMessage));
            return readOnlyFields;
        }
        /// <summary>
        /// Picks the general settings that decide read-only fields. When collection-level
        /// configuration is active, the entry whose Id equals collectionId is used; otherwise the
        /// top-level user settings are used. In both paths BaselineSettings must be non-null before
        /// GeneralSettings is read, and a result that is not a GeneralSettings becomes null.
        /// </summary>
        private static GeneralSettings GetGeneralSettings(string collectionId)
        {
            DebugLogger.LogStart(nameof(BaselineRepository), nameof(GetGeneralSettings));

            RootSettings iG4TFSSettings = SettingsHelper.iG4TFSSettings;
            GeneralSettings generalSettings = null;

            try
            {
                if (iG4TFSSettings != null)
                {
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection))
                    {
                        // Find returns null when no collection has this id. The following null
                        // check then leaves generalSettings null, and every field is treated as
                        // not read-only.
                        CollectionSettings collectionSettings = iG4TFSSettings.CollectionSettings.Find(cs => String.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);

                        CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);

                        if (collectionSettings != null && collectionSettings.UserSettings != null && collectionSettings.UserSettings.BaselineSettings != null)
                        {
                            generalSettings = collectionSettings.UserSettings.GeneralSettings as GeneralSettings;
                        }
                    }
                    else if (iG4TFSSettings.UserSettings != null && iG4TFSSettings.UserSettings.BaselineSettings != null)
                    {
                        generalSettings = iG4TFSSettings.UserSettings.GeneralSettings as GeneralSettings;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(BaselineRepository), nameof(GetGeneralSettings));

            return generalSettings;
        }

        /// <summary>
        /// Set default area and iteration value when wave and baseline have different area path and iteration path values.
        /// </summary>
        /// <param name="srcField"></param>
        /// <returns>string containing exact area path and iterationPath</returns>
        private static string SetDefaultAreaIterationPath(IServerElementProperty srcField, WrapperCollection<ISCNode> projectAreaIterationNodes)
        {
            DebugLogger.LogStart("BaselineRepository", "SetDefaultAreaIterationPath");
            string areaIterationValue = string.Empty;
            if (srcField == null && srcField.Value == null)
            {
                DebugLogger.LogEnd("BaselineRepository", "SetDefaultAreaIterationPath");
                return areaIterationValue;
            }
            // A value that is not a string, or an empty string, yields no mapping.
            string legacyValue = srcField.Value as string;
            if (string.IsNullOrEmpty(legacyValue))
            {
                DebugLogger.LogEnd("BaselineRepository", "SetDefaultAreaIterationPath");
                return areaIterationValue;
            }
            int index = legacyValue.IndexOf(@"\", StringComparison.InvariantCulture);
            // A value with no backslash, or one that starts with a backslash, also gives no
            // mapping. Only a path with a non-empty first segment followed by more is mapped.
            if (index <= 0)
            {
                DebugLogger.LogEnd("BaselineRepository", "SetDefaultAreaIterationPath");
                return areaIterationValue;
            }
            // The kept part starts with the backslash itself. As a result, "\Team" cannot match a
            // node named "OldTeam" in the middle of a segment; it only matches where a segment
            // boundary precedes "Team".
            string areaIterationSubString = legacyValue.Substring(index, legacyValue.Length - index);
            if (string.IsNullOrEmpty(areaIterationSubString))
            {
                DebugLogger.LogEnd("BaselineRepository", "SetDefaultAreaIterationPath");
                return areaIterationValue;
            }
            if (projectAreaIterationNodes != null && projectAreaIterationNodes.Count > 0)
            {
                foreach (ISCNode projectAreaIterationNode in projectAreaIterationNodes)
                {
                    // The test is a case-insensitive substring check on the whole node path. A
                    // deeper node such as "NewProj\Team\Sprint 1\Week 2" also contains
                    // "\Team\Sprint 1", so the first node in traversal order wins.
                    if (projectAreaIterationNode.Path.ToLower().Contains(areaIterationSubString.ToLower()))
                    {
                        areaIterationValue = projectAreaIterationNode.Path.ToString();
                        break;
                    }
                    else if (projectAreaIterationNode.ChildNodes.Count > 0)
                    {
                        // Nested matches are written through the ref argument. The loop breaks
                        // only on a direct match at this level, so later top-level nodes can still
                        // replace a value found in a subtree.
                        SetNestedDefaultAreaIterationPath(projectAreaIterationNode.ChildNodes, areaIterationSubString, ref areaIterationValue);
                    }
                }
            }


            DebugLogger.LogEnd("BaselineRepository", "SetDefaultAreaIterationPath");
            return areaIterationValue;
        }
        /// <summary>
        /// Sets nested Area and Iteration Path
        /// </summary>
        /// <param name="projectAreaIterationNodes"></param>
        /// <param name="areaIterationSubString"></param>
        /// <param name="areaIterationValue"></param>
        /// <returns></returns>
        private static string SetNestedDefaultAreaIterationPath(WrapperCollection<ISCNode> projectAreaIterationNodes, string areaIterationSubString, ref string areaIterationValue)
        {
            DebugLogger.LogStart("BaselineRepository", "SetNestedDefaultAreaIterationPath");
            if (string.IsNullOrEmpty(areaIterationSubString))
            {
                DebugLogger.LogEnd("BaselineRepository", "SetDefaultAreaIterationPath");
                return areaIterationValue;
            }
            if (projectAreaIterationNodes != null && projectAreaIterationNodes.Count > 0)
            {
                foreach (ISCNode projectAreaIterationNode in projectAreaIterationNodes)
                {
                    // A direct match stops this level's loop. A match found by the recursive call
                    // below does not, so sibling nodes after it can replace the value.
                    if (projectAreaIterationNode.Path.ToLower().Contains(areaIterationSubString.ToLower()))
                    {
                        areaIterationValue = projectAreaIterationNode.Path.ToString();
                        break;
                    }
                    else if (projectAreaIterationNode.ChildNodes.Count > 0)
                    {
                        SetNestedDefaultAreaIterationPath(projectAreaIterationNode.ChildNodes, areaIterationSubString, ref areaIterationValue);
                    }
                }
            }
            DebugLogger.LogEnd("BaselineRepository", "SetNestedDefaultAreaIterationPath");
            return areaIterationValue;
        }
    }
}

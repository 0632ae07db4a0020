/*
 * Adds a new work item as a section under an existing SmartDocs section of a version package, and
 * returns the display sections generated for it. AddNewWorkItemCore loads the context work item
 * and its package, rejects locked packages and work item types the template does not allow, then
 * creates the item. Before the first save, UpdateDefaultNInheritedProperties fills the new item
 * from template defaults or parent values, and the other helpers resolve area and iteration paths
 * through mResourceRepository. The new item is then linked to the context item by trying link
 * types in order, recorded in the package, and the package is saved before sections are generated.
 * The package object and the context section's tag are shared, mutable state: both are changed in
 * place and the package is written back twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Integration.Mongo.RevisionLink;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IIndexableMongoMeta, ISaveAsTemplateComponent, IVersionManagement,
        IContentModel, IRollback, ISyncToSourceControl
    {
        #region Private methods

        /// <summary>
        /// Returns the sections generated for the new work item, with column data filled in when
        /// columnsList has entries, and sorted. Steps run in a fixed order: validate, create and
        /// save, link, record in the package, persist, generate, then increment ChildCount. The
        /// index of the new item depends on ChildCount not yet being incremented. workItemTitle
        /// falls back to the type name. Any exception is logged and rethrown.
        /// </summary>
        private SmartDocsSectionCollection AddNewWorkItemCore(SmartDocsSection contextSmartDocsSection,
            SmartDocDisplayPropsCollection columnsList, string workItemType, string workItemTitle = null,
            bool firePropagationEvent = false, float tzOffset = 0.0f)
        {
            DebugLogger.LogStart("VariantManagementRepository", "AddNewWorkItemCore");
            // This collection is only returned when no exception occurred, so callers never
            // receive a partially built result.
            SmartDocsSectionCollection generatedSmartDocsSection = new SmartDocsSectionCollection();

            try
            {
                // Fetches just the context item and takes element [0]; the null check below covers
                // a missing item.
                int[] ids = { contextSmartDocsSection.Id };
                IServerElement contextServerElement = (IServerElement)mPersistenceServer.ServerElements
                    .Get(ids, true, true, true, null, true, true)[0];
                if (contextServerElement == null)
                {
                    throw new Exception(string.Format("Failed to get context WorkItem with ID: {0}",
                        contextSmartDocsSection.Id));
                }

                RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                // The controller is built from the logged-in user and the "collectionId" setting;
                // Guid.Parse throws if that setting is not in GUID form.
                RevModelController modelController = new RevModelController(
                    mPersistenceServer.TfsLoggedInUserInfo,
                    Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));

                if (contextSectionTag == null)
                {
                    throw new Exception("Context section tag not found.");
                }

                // A live context item is refreshed so that its later reads and link creation work
                // against current server state.
                if (contextSectionTag.WorkItemInfo.IsLive)
                {
                    contextServerElement.Refresh();
                }

                // Both a non-success status and a Tag that is not a RevVersionPackage end the
                // call. A locked package is rejected before any work item is created, so nothing
                // has to be undone on these paths.
                OperationResult operationResult = modelController.GetVersionPackage(null, null, contextSectionTag.PackageId);
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new Exception("Failed to get Version Package ID: " + contextSectionTag.PackageId);
                }

                RevVersionPackage versionPackage = operationResult.Tag as RevVersionPackage;
                if (versionPackage == null)
                {
                    throw new Exception("Unable to find Version Package with ID: " + contextSectionTag.PackageId);
                }

                if (versionPackage.Locked)
                {
                    throw new Exception("Package with ID: " + contextSectionTag.PackageId + " is locked.");
                }

                // The template supplies both AlternateLinkType (the fallback link types) and
                // Numbering (used by the section generator at the end).
                SmartDocsTemplate template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer,
                    versionPackage.Template, versionPackage.Id, modelController);
                if (template == null)
                {
                    throw new Exception("Failed to get template: " + versionPackage.Template);
                }

                // Captured once and used later both for the update-id refresh and to decide
                // whether propagation fires.
                bool isContextSectionLive = contextSectionTag.WorkItemInfo.IsLive;
                // Split always yields at least one element, even for an empty string, and entries
                // are not trimmed. As a result, the fallback loop further down always has
                // something to try.
                string[] linkTypes = template.AlternateLinkType.Split(',');

                // Picks the template node that governs the new item. A recursive hierarchy of the
                // same type reuses itself. For example, a "Requirement" node with isRecursive set,
                // when adding a "Requirement", returns that node. Otherwise the first entry in
                // links with a matching wiType is used. If neither applies, the type is refused.
                SmartDocsTemplateItem smartDocsTemplateItem = null;
                if (contextSmartDocsSection.SectionHierarchy.isRecursive &&
                    contextSmartDocsSection.SectionHierarchy.wiType == workItemType)
                {
                    smartDocsTemplateItem = contextSmartDocsSection.SectionHierarchy;
                }
                else if (contextSmartDocsSection.SectionHierarchy.links != null)
                {
                    smartDocsTemplateItem = contextSmartDocsSection.SectionHierarchy.links.Find(
                        item => { return item.wiType == workItemType; });
                }

                if (smartDocsTemplateItem == null)
                {
                    throw new Exception("Work Item type not allowed in current template context.");
                }

                // A null or empty title becomes the type name, so adding a "Task" without a title
                // yields an item titled "Task".
                if (string.IsNullOrEmpty(workItemTitle))
                {
                    workItemTitle = workItemType;
                }

                // Only System.Title is supplied at creation. Every other field comes from
                // UpdateDefaultNInheritedProperties before the save below, so the first saved
                // revision already carries the template or parent values.
                operationResult = mPersistenceServer.ServerElements.Create(workItemType, new Dictionary<string, string>
                {
                    { "System.Title", workItemTitle }
                });
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new Exception("Failed to create WorkItem of type:" + workItemType + ", message: '" + operationResult.Message + "' exception:" + operationResult.ExceptionObject?.Message);
                }

                IServerElement newServerElement = (IServerElement)operationResult.Tag;

                //by default from template.
                UpdateDefaultNInheritedProperties(contextServerElement, newServerElement, smartDocsTemplateItem);

                // Saving happens before linking, and every link call below refers to
                // newServerElement.Id. If the save fails, the exception text falls back to an
                // empty string when there is no exception object.
                operationResult = newServerElement.Save(true);
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    DebugLogger.LogInfo("*** Work Item save operation failed.");
                    throw new Exception(operationResult.ExceptionObject?.Message ?? "");
                }

                string childWiLinkType = null;

                // A package-root context gets no server link; the new item is added to RootItems
                // further down instead.
                if (!contextSectionTag.IsPackageRoot)
                {
                    bool linkCreated = false;

                    //In case of inline SmartDocs Section [neither Root nor Child] & having Alternate and LinkType both are same or not same.
                    if (smartDocsTemplateItem.linkTypes != null && smartDocsTemplateItem.linkTypes.Count > 0)
                    {
                        // Because Count is greater than zero here, null only results when the
                        // first entry is itself null. In that case the template's alternate link
                        // types are tried instead of the item's own list.
                        childWiLinkType = smartDocsTemplateItem.linkTypes.FirstOrDefault();
                        if (childWiLinkType == null)
                        {
                            // Tries each alternate link type in order. A thrown exception is
                            // logged and the next type is tried; the first successful result
                            // records the type and stops the loop.
                            foreach (var alternateLink in linkTypes)
                            {
                                try
                                {
                                    operationResult = contextServerElement.CreateLinkToExistingWorkItem(
                                        new[] { newServerElement.Id }, alternateLink, string.Empty, false);
                                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        childWiLinkType = alternateLink;
                                        linkCreated = true;
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }
                        }
                        else
                        {
                            // Same first-success loop over the template item's own link types. For
                            // example, with ["Child", "Related"], "Related" is only attempted if
                            // creating a "Child" link fails or throws.
                            foreach (var alternateLink in smartDocsTemplateItem.linkTypes)
                            {
                                try
                                {
                                    operationResult = contextServerElement.CreateLinkToExistingWorkItem(
                                        new[] { newServerElement.Id }, alternateLink, string.Empty, false);
                                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        childWiLinkType = alternateLink;
                                        linkCreated = true;
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }
                        }
                    }
                    else if (linkTypes.Length > 0)
                    {
                        // Reached when the template item defines no link types; falls back to the
                        // template-wide alternate types, using the same first-success rule.
                        foreach (string linkType in linkTypes)
                        {
                            try
                            {
                                operationResult = contextServerElement.CreateLinkToExistingWorkItem(new[] { newServerElement.Id }, linkType, string.Empty, false);
                                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    childWiLinkType = linkType;
                                    linkCreated = true;
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        }
                    }

                    // No link type succeeded. The new work item is deleted so it does not remain
                    // unattached; a failure to delete is only logged, and an exception is thrown
                    // either way.
                    if (!linkCreated)
                    {
                        try
                        {
                            mPersistenceServer.ServerElements.Delete(newServerElement.Id);
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }

                        // operationResult here is from the last link attempt that returned a
                        // result. If every attempt threw, it is still the successful save result.
                        // A link-limit message (CONST_WORKITEM_LINK_EXCEED) produces a specific
                        // error carrying that text; every other failure falls through to the
                        // generic message.
                        if (operationResult.ExceptionObject != null && 
                            ((TfsWorkItemException)operationResult.ExceptionObject).ExceptionMessage == CONST_WORKITEM_LINK_EXCEED)
                        {
                            throw new Exception(string.Format("Failed to create link with Work Item Id: {0}, message: '{1}' exception:{2}",
                                  contextServerElement.Id, operationResult.Message,
                                  ((TfsWorkItemException)operationResult.ExceptionObject).ExceptionMessage));
                        }

                        throw new Exception(string.Format(
                            "Failed to create link between Context SmartDocs Section(WI): '{0}' and New SmartDocs Section(WI): '{1}'. Deleting newly Work Item from ADO: '{2}'",
                            contextServerElement.Id, newServerElement.Id, newServerElement.Id));
                    }
                }

                // Fetched once and reused twice: for the stored field values below and for the
                // column data at the end.
                TestCaseDetailedInfo newTestCaseDetailedInfo =
                    VariantManagementUtility.GetTestCaseDetailedInfo(mPersistenceServer, newServerElement, true);

                // The new item is recorded as live. SmartDocsIndex places it after the existing
                // children; with ChildCount at 3, it gets index 4.
                RevWorkItemInfo newWorkItemInfo = new RevWorkItemInfo
                {
                    WorkItemId = newServerElement.Id,
                    Type = newServerElement.Type,
                    WorkItemRev = newServerElement.Rev,
                    WorkItemUpdateId = newServerElement.UpdateId,
                    IsLive = true,
                    FieldValues = new RevWorkItemFieldValues
                    {
                        Fields = VariantManagementUtility.GetWorkItemFieldsToSave(mRevWiFieldsDetailMode, newServerElement,
                            smartDocsTemplateItem.displayProps, newTestCaseDetailedInfo),
                    },
                    ParentPath = contextSectionTag.WorkItemInfo.Path,
                    SmartDocsIndex = contextSectionTag.ChildCount + 1,
                };

                RevLink newLink = null;
                // Under a package root, the item becomes a new root entry and no RevLink is
                // created, so newLink stays null for the generator.
                if (contextSectionTag.IsPackageRoot)
                {
                    versionPackage.RootItems.Add(newWorkItemInfo);
                }
                else
                {
                    // The link type that actually succeeded above is reused here; it is worked out
                    // from the template only when none was recorded.
                    childWiLinkType = !string.IsNullOrEmpty(childWiLinkType) ? childWiLinkType
                        : smartDocsTemplateItem.linkTypes == null || smartDocsTemplateItem.linkTypes.Count == 0 
                        ? string.Empty : smartDocsTemplateItem.linkTypes.FirstOrDefault();

                    // Reached only if the recorded link type is empty. "Child" is preferred over
                    // "Related" when the alternate types list them, matched with
                    // StringEqualityComparer(true). If neither is listed, the new work item is
                    // deleted and an exception is thrown.
                    if (string.IsNullOrEmpty(childWiLinkType))
                    {
                        if (linkTypes.Contains(CONST_CHILD_WI_LINK_TYPE, new StringEqualityComparer(true)))
                        {
                            childWiLinkType = CONST_CHILD_WI_LINK_TYPE;
                        }
                        else if (linkTypes.Contains(CONST_RELATED_WI_LINK_TYPE, new StringEqualityComparer(true)))
                        {
                            childWiLinkType = CONST_RELATED_WI_LINK_TYPE;
                        }
                        else
                        {
                            mPersistenceServer.ServerElements.Delete(newServerElement.Id);
                            throw new Exception("Failed to decide relation type between Locked -> Live WorkItems.");
                        }
                    }

                    newWorkItemInfo.ParentPath = contextSectionTag.WorkItemInfo.Path;

                    // In case of child section is live while parent section is locked then we need to update 
                    // work item update id of parent working item live
                    if (isContextSectionLive)
                    {
                        // getting latest parents from live otherwise it would be expensive!
                        IServerElement updateContextServerElement = (IServerElement)mPersistenceServer.ServerElements
                            .Get(ids, true, true, true, null, true, false)[0];
                        // This refetch ends with false, unlike the first Get call. Its UpdateId
                        // becomes the context item's stored update id.
                        if (updateContextServerElement != null)
                        {
                            // The new item's stored update id is raised by one over the value read
                            // after its save. For example, 1 becomes 2.
                            newWorkItemInfo.WorkItemUpdateId += 1;
                            contextSectionTag.WorkItemInfo.WorkItemUpdateId = updateContextServerElement.UpdateId;
                            // A root context also appears in RootItems. The matching live entry
                            // with the same path gets the new id; writing it back at its index
                            // stores the same object again.
                            if (contextSectionTag.IsRoot)
                            {
                                // need to update version package also.
                                RevWorkItemInfo originalRootWiInfo = versionPackage.RootItems.Find(info => info.IsLive && info.Path == contextSectionTag.WorkItemInfo.Path);
                                if (originalRootWiInfo != null)
                                {
                                    int index = versionPackage.RootItems.IndexOf(originalRootWiInfo);
                                    originalRootWiInfo.WorkItemUpdateId = updateContextServerElement.UpdateId;
                                    versionPackage.RootItems[index] = originalRootWiInfo;
                                }
                            }
                            // Every live link that starts at the context path takes the refreshed
                            // id. The next statement does the same for links ending there, so all
                            // references to the context item in the package agree with the server.
                            versionPackage.Items.FindAll(link => link.FromWorkItem.IsLive &&
                                          link.FromWorkItem.Path == contextSectionTag
                                              .WorkItemInfo.Path).ToList().ForEach(link =>
                                          {
                                              link.FromWorkItem.WorkItemUpdateId =
                                                  updateContextServerElement.UpdateId;
                                          });

                            versionPackage.Items
                                .Where(x => x.ToWorkItem.IsLive &&
                                            x.ToWorkItem.Path == contextSectionTag.WorkItemInfo.Path).ToList()
                                .ForEach(link =>
                                {
                                    link.ToWorkItem.WorkItemUpdateId = updateContextServerElement.UpdateId;
                                });
                        }
                    }

                    // The link gets a fresh GUID id and runs from the context item to the new item
                    // with the link type chosen above. The generator receives it as ParentRevLink.
                    newLink = new RevLink
                    {
                        Id = Guid.NewGuid().ToString(),
                        LinkType = childWiLinkType,
                        FromWorkItem = contextSectionTag.WorkItemInfo,
                        ToWorkItem = newWorkItemInfo
                    };

                    versionPackage.Items.Add(newLink);
                }

                // This first save persists the new item in the package before sections are
                // generated. If it fails, an exception is thrown, while the work item and its
                // server link remain in place.
                operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Propagation fires only when requested and the context is either a package
                    // root or not live. For example, a live, non-root context with the flag set
                    // skips PerformAddPropagation.
                    if (firePropagationEvent && !(isContextSectionLive && !contextSectionTag.IsPackageRoot))
                    {
                        PerformAddPropagation(contextSectionTag.PackageId, contextSectionTag.WorkItemInfo.Path,
                            newWorkItemInfo, childWiLinkType);
                    }
                }
                else
                {
                    throw new Exception("Failed to update Version Package ID: " + contextSectionTag.PackageId +
                                        ", message: '" + operationResult.Message + "' exception:" +
                                        operationResult.ExceptionObject?.Message);
                }

                // Equals the SmartDocsIndex given above, because ChildCount is only incremented
                // after generation.
                int newSectionIndex = contextSectionTag.ChildCount + 1;

                string collectionId =
                    mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                string projectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                CommonUtility.GetDateTimePattern(collectionId, projectName);
                CommonUtility.GetTimeStampShowSetting(collectionId, projectName);
                // The generator is seeded with exactly one item describing the new work item, its
                // parent, its link and its template node. It returns the sections to display for
                // it.
                SmartDocsSectionCollection smartDocsSections = new SmartDocsGeneratorLive(versionPackage, template.Numbering, null, contextSmartDocsSection,
                        null, null, 0.0f,
                        null, true)
                    {
                        NextSetOfGeneratorItems =
                        {
                            new SmartDocsGeneratorItem
                            {
                                CurrentRevWiInfo = newWorkItemInfo,
                                ParentRevWiInfo = contextSectionTag.WorkItemInfo,
                                ParentRevLink = newLink,
                                CurrentSmartDocsTemplateItem = smartDocsTemplateItem,
                                Index = newSectionIndex,
                                ParentSmartDocsSection = contextSmartDocsSection,
                                RequireToRefresh = false,
                            }
                        }
                    }
                    .Execute();

                generatedSmartDocsSection.AddRange(smartDocsSections);
                // LastChildId changes only when more than one section comes back. With a single
                // section, it keeps its previous value.
                if (smartDocsSections.Count > 1)
                {
                    contextSmartDocsSection.LastChildId = smartDocsSections.Last().UniqueId;
                }

                // Incrementing ChildCount after generation keeps the next addition's index one
                // higher. The tag is reassigned to the section so the change stays attached to it.
                contextSectionTag.ChildCount++;
                contextSmartDocsSection.TagSection = contextSectionTag;

                // Saves the package a second time; this result is not checked.
                operationResult = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
                List<IServerElement> newElements = new List<IServerElement>();
                if (newServerElement != null)
                    newElements.Add(newServerElement);

                TestCaseDetailedCollection testsInfo = new TestCaseDetailedCollection();

                if (newTestCaseDetailedInfo != null)
                {
                    testsInfo.Add(newTestCaseDetailedInfo);
                }

                // Column data is filled only when there are sections, a new element and requested
                // columns. An empty columnsList leaves the sections without column values.
                if (generatedSmartDocsSection != null && generatedSmartDocsSection.Count > 0 &&
                    newElements.Count > 0 && columnsList != null && columnsList.Count > 0)
                {
                    SetColumnsDataInSmartDocsSections(ref generatedSmartDocsSection, newElements, testsInfo, null, null,
                        "", 0.0f, columnsList);
                }

                generatedSmartDocsSection.SortEx();
            }
            catch (Exception ex)
            {
                // The end marker is logged on this path too, and the bare throw keeps the original
                // stack trace for callers.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "AddNewWorkItemCore");
                // Re-throw the error and take care of it upward in the stacks!
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "AddNewWorkItemCore");
            return generatedSmartDocsSection;
        }

        /// <summary>
        /// To set the Default and inherited values into ChildServerElement
        /// </summary>
        /// <param name="parentServerElement"></param>
        /// <param name="newServerElement"></param>
        private void UpdateDefaultNInheritedProperties(IServerElement parentServerElement, IServerElement newServerElement, SmartDocsTemplateItem smartDocsTemplateItem)
        {
            // Applies either inherited parent values or template defaults to the unsaved new item.
            // In inherit mode, selected parent properties are copied first and area and iteration
            // paths are re-resolved. Template defaults are applied afterwards only when
            // preferDefaultPropOverInheritParentWiProp is set, so they overwrite inherited values.
            // Without inheritance, defaults are applied directly.
            DebugLogger.LogStart("VariantManagementRepository", "UpdateDefaultNInheritedProperties");
            // Reads the token from the current HTTP request, so this method needs an active
            // request context. The token is passed to every area and iteration path lookup.
            string accessToken = HttpContext.Current.Request.Headers["tokenkey"];
            if (smartDocsTemplateItem.isInheritParentWiProp)
            {
                if (smartDocsTemplateItem.inheritParentItemPropsCollection != null && smartDocsTemplateItem.inheritParentItemPropsCollection.Count > 0)
                {
                    SetSelectedParentServerElemPropIntoChild(newServerElement, parentServerElement, smartDocsTemplateItem.inheritParentItemPropsCollection);
                    //To get the value of Area path and iteration path proper in inheritParentItemPropsCollection.
                    UpdateInheritPropertiesCollection(smartDocsTemplateItem.inheritParentItemPropsCollection, accessToken, newServerElement, parentServerElement);
                }
                // To check, If accept parent work-item props and prefer template default prop over parent work-item prop.
                if (smartDocsTemplateItem.preferDefaultPropOverInheritParentWiProp && smartDocsTemplateItem.props != null && smartDocsTemplateItem.props.Count > 0)
                {
                    SetTemplateDefaultProperties(newServerElement, smartDocsTemplateItem.props, accessToken);
                    // In this branch, template entries are matched by display name ("Iteration
                    // Path", "Area Path") rather than by reference name.
                    UpdateWorkItemFieldsByDocsProperties(smartDocsTemplateItem.props, accessToken, newServerElement, true);
                }
            }
            else
            {
                if (smartDocsTemplateItem.props != null && smartDocsTemplateItem.props.Count > 0)
                {
                    SetTemplateDefaultProperties(newServerElement, smartDocsTemplateItem.props, accessToken);
                    UpdateWorkItemFieldsByDocsProperties(smartDocsTemplateItem.props, accessToken, newServerElement);
                }
            }
            DebugLogger.LogEnd("VariantManagementRepository", "UpdateDefaultNInheritedProperties");
        }

        /// <summary>
        /// Re-resolves the template's iteration and area path values through mResourceRepository
        /// and writes each non-empty result into the matching system field of the created element.
        /// The collection itself is returned unchanged.
        /// </summary>
        private SmartDocspropCollection UpdateWorkItemFieldsByDocsProperties(SmartDocspropCollection templateProperties, string accessTokenKey, IServerElement createdServerElement, bool getPropertyByName = false)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetAreaAndIterationPathTemplateValue");

            // to prepare a data-structure for Area/Iteration Path Irrespective of Project, to get Area/Iteration path accordingly
            WrapperCollection<ISCNode> OverallAreaPath = new WrapperCollection<ISCNode>();
            WrapperCollection<ISCNode> overallIterationPath = new WrapperCollection<ISCNode>();

            string iterationPath = string.Empty;
            string areaPath = string.Empty;

            IServerElementProperty serverElementProperty = null;

            int iterationPathIndex = -1;
            int areaPathIndex = -1;

            if (templateProperties != null && templateProperties.Count > 0)
            {
                // getPropertyByName chooses between matching by display name and matching by
                // reference name. FindIndex returns only the first matching entry.
                if (getPropertyByName)
                    iterationPathIndex = templateProperties.FindIndex(x => x.name == "Iteration Path");
                else
                    iterationPathIndex = templateProperties.FindIndex(x => x.referenceName == "System.IterationPath");
                if (iterationPathIndex > -1)
                {
                    // overallIterationPath starts empty on every call and is passed by reference
                    // to the lookup. An empty result leaves the field as it was.
                    iterationPath = mResourceRepository.GetIterationPath(templateProperties[iterationPathIndex].value, accessTokenKey, ref overallIterationPath);
                    if (!string.IsNullOrEmpty(iterationPath))
                    {
                        serverElementProperty = createdServerElement.Properties["System.IterationPath"];
                        if (serverElementProperty != null)
                            serverElementProperty.Value = iterationPath;
                    }
                }
                if (getPropertyByName)
                    areaPathIndex = templateProperties.FindIndex(x => x.name == "Area Path");
                else
                    areaPathIndex = templateProperties.FindIndex(x => x.referenceName == "System.AreaPath");
                if (areaPathIndex > -1)
                {
                    // The same lookup for the area path. Only a non-empty resolved value is
                    // written, and only when the element has a System.AreaPath property.
                    areaPath = mResourceRepository.GetAreaPath(templateProperties[areaPathIndex].value, accessTokenKey, ref OverallAreaPath);
                    if (!string.IsNullOrEmpty(areaPath))
                    {
                        serverElementProperty = createdServerElement.Properties["System.AreaPath"];
                        if (serverElementProperty != null)
                            serverElementProperty.Value = areaPath;
                    }
                }
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetAreaAndIterationPathTemplateValue");
            return templateProperties;
        }

        /// <summary>
        /// Copies each template default onto the element property with the same name. System.State
        /// is never set here. Area and iteration paths go through the repository lookup when a
        /// token is present; otherwise their raw template value is written.
        /// </summary>
        private void SetTemplateDefaultProperties(IServerElement serverElement, SmartDocspropCollection propCollection, string accessTokenKey)
        {
            DebugLogger.LogStart("VariantManagementRepository", "SetTemplateDefaultProperties");
            if (serverElement != null && propCollection != null)
            {
                // to prepare a data-structure for Area/Iteration Path Irrespective of Project, to get Area/Iteration path accordingly
                WrapperCollection<ISCNode> OverallAreaPath = new WrapperCollection<ISCNode>();
                WrapperCollection<ISCNode> overallIterationPath = new WrapperCollection<ISCNode>();

                // Each property is handled in its own try block, so one failing property is logged
                // and the rest are still applied.
                foreach (SmartDocsProp prop in propCollection)
                {
                    try
                    {
                        // Matching is by prop.name. Template entries without a same-named element
                        // property are skipped.
                        if (serverElement.Properties.Contains(prop.name))
                        {
                            IServerElementProperty elemProp = serverElement.Properties[prop.name];
                            if (elemProp != null && elemProp.ReferenceName != "System.State")
                            {
                                // checking whether, If prop is 'Area Path', Then get AreaPath from some API
                                // because it demands Project Name also, In this way we can maintain Area Path correctly also.
                                if (!string.IsNullOrEmpty(accessTokenKey) && elemProp.ReferenceName == "System.AreaPath")
                                {
                                    string areaPath = mResourceRepository.GetAreaPath(prop.value, accessTokenKey, ref OverallAreaPath);
                                    if (!string.IsNullOrEmpty(areaPath))
                                        elemProp.Value = areaPath;
                                }
                                // checking whether, If prop is 'Iteration Path', Then get IterationPath from some API
                                // because it demands Project Name also, In this way we can maintain Iteration Path correctly also.
                                else if (!string.IsNullOrEmpty(accessTokenKey) && elemProp.ReferenceName == "System.IterationPath")
                                {
                                    string iterationPath = mResourceRepository.GetIterationPath(prop.value, accessTokenKey, ref overallIterationPath);
                                    if (!string.IsNullOrEmpty(iterationPath))
                                        elemProp.Value = iterationPath;
                                }
                                else
                                {
                                    elemProp.Value = prop.value;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
            DebugLogger.LogEnd("VariantManagementRepository", "SetTemplateDefaultProperties");
        }

        /// <summary>
        /// To update the inheritPropertiesCollection for proper Area path and iteration path.
        /// </summary>
        /// <param name="smartDocDisplayPropsCollection">To update for proper Area path and iteration path</param>
        /// <param name="accessTokenKey">to get the Area and Iteration path</param>
        /// <param name="createdServerElement">Set the Area and iteration path from here</param>
        /// <param name="parentServerElement">For getting iteration and Area path</param>
        /// <returns>SmartDocDisplayPropsCollection</returns>
        private SmartDocDisplayPropsCollection UpdateInheritPropertiesCollection(SmartDocDisplayPropsCollection smartDocDisplayPropsCollection, string accessTokenKey, IServerElement createdServerElement, IServerElement parentServerElement)
        {
            // For each of iteration and area path listed in the inherit collection, reads the
            // parent's value and resolves it through mResourceRepository. A non-empty result is
            // written into the created element. The collection is returned unchanged.
            DebugLogger.LogStart("VariantManagementRepository", "UpdateInheritPropertiesCollection");

            // to prepare a data-structure for Area/Iteration Path Irrespective of Project, to get Area/Iteration path accordingly
            WrapperCollection<ISCNode> OverallAreaPath = new WrapperCollection<ISCNode>();
            WrapperCollection<ISCNode> overallIterationPath = new WrapperCollection<ISCNode>();

            string iterationPath = string.Empty;
            string areaPath = string.Empty;

            IServerElementProperty elementProperty = null;
            IServerElementProperty createdElementProp = null;

            if (smartDocDisplayPropsCollection != null && smartDocDisplayPropsCollection.Count > 0)
            {
                // Membership is checked by ReferenceName only. Display names in the inherit
                // collection do not trigger this copy.
                if (smartDocDisplayPropsCollection.FindIndex(x => x.ReferenceName == "System.IterationPath") > -1)
                {
                    elementProperty = parentServerElement.Properties["System.IterationPath"];
                    // An empty parent value skips the lookup, so the child keeps whatever value it
                    // already had.
                    if (elementProperty != null && !string.IsNullOrEmpty(elementProperty.Value.ToString()))
                    {
                        iterationPath = mResourceRepository.GetIterationPath(elementProperty.Value.ToString(), accessTokenKey, ref overallIterationPath);
                        if (!string.IsNullOrEmpty(iterationPath))
                        {
                            createdElementProp = createdServerElement.Properties["System.IterationPath"];
                            if (elementProperty != null)
                                createdElementProp.Value = iterationPath;
                        }
                    }
                }
                if (smartDocDisplayPropsCollection.FindIndex(x => x.ReferenceName == "System.AreaPath") > -1)
                {
                    // The same steps for the area path, using a fresh overall area path collection
                    // built on this call.
                    elementProperty = parentServerElement.Properties["System.AreaPath"];
                    if (elementProperty != null && !string.IsNullOrEmpty(elementProperty.Value.ToString()))
                    {
                        areaPath = mResourceRepository.GetAreaPath(elementProperty.Value.ToString(), accessTokenKey, ref OverallAreaPath);
                        if (!string.IsNullOrEmpty(areaPath))
                        {
                            createdElementProp = createdServerElement.Properties["System.AreaPath"];
                            if (elementProperty != null)
                                createdElementProp.Value = areaPath;
                        }
                    }
                }
            }
            DebugLogger.LogEnd("VariantManagementRepository", "UpdateInheritPropertiesCollection");
            return smartDocDisplayPropsCollection;
        }

        #endregion
    }
}

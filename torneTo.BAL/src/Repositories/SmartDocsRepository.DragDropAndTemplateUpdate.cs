/*
 * Moves document sections within a tree of SmartDocsMetaInfo nodes and keeps the matching work
 * item links on the server in step. It also rewrites the template embedded in SmartDocs files.
 * DragDropSection moves a node to a new parent, removing and recreating server links depending on
 * the template's work item mappings, and returns the sibling updates it collects. Deferred
 * parent/child link work is handed to PerformSmartDocsHierarchyLinksOperation, which runs on a
 * background task. DragDropChangeOrder only reorders within one parent. UpdateTemplate and
 * UpdateAllTemplate look up a template by TemplateGuid through the recursive FindAndUpdateTemplate
 * and check the rewritten file in, while ChangeTemplate copies one given template into several
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using torneTo.BAL.Models.SmartDocs;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Persistence;

using Newtonsoft.Json;

namespace torneTo.BAL.Repositories
{
	public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, torneTo.Web.Common.Interfaces.Mongo.IIndexableMongoMeta
	{
		#region Private

		/// <summary>
		/// Moves the dragged node from its current parent to the target node in metaInfos and
		/// returns the collected sibling updates. If the parent, the target, the parent's children
		/// or the node itself cannot be found, or removal fails, nothing moves and the returned
		/// collection is empty.
		/// </summary>
		private SmartDocsMetaInfoCollection DragDropSection(SmartDocsSection dragableSection, SmartDocsSection targetSection, DragType dragType, SmartDocsMetaInfo smartDocsMetaInfo, SmartDocsTemplate smartDocsTemplate, ICollection<string> workItemTypes, List<SmartDocsMetaInfo> metaInfos, IServerElementBase[] serverElementBases)
		{
			DebugLogger.LogStart("SmartDocsRepository", nameof(DragDropSection));
			var tfsLinksMetaInfo = new SmartDocsMetaInfoCollection();

			var rootItemId = smartDocsMetaInfo.Id.ToString();

			var parentItemParentPath = GetParentItemParentPath(dragableSection.ParentPath);

			// Both lookups match on id and on a parent path passed through GetCompatibleParentPath
			// with the root id, so a node is picked at one specific position in the tree, not just
			// by id.
			var parentItem = metaInfos.Find(t => t.Id == dragableSection.ParentId && GetCompatibleParentPath(t.ParentPath, rootItemId) == parentItemParentPath);
			var targetItem = metaInfos.Find(t => t.Id == targetSection.Id && GetCompatibleParentPath(t.ParentPath, rootItemId) == targetSection.ParentPath);
			if (parentItem != null && targetItem != null && parentItem.Children != null)
			{
				var foundItem = parentItem.Children.Find(child => child.Id == dragableSection.Id);
				if (foundItem != null)
				{
					// The node is detached first; the target's child list is created on demand so
					// the later Add or Insert cannot hit null.
					if (parentItem.Children.Remove(foundItem))
					{
						if (targetItem.Children == null)
						{
							targetItem.Children = new List<SmartDocsMetaInfo>();
						}
						foundItem.ParentId = targetItem.Id;
						// The new type path is the target's ParentTypePath plus the dragged type,
						// e.g. "Epic" and "Feature" give "Epic/Feature".
						foundItem.ParentTypePath = targetSection.ParentTypePath + "/" + dragableSection.Type;
						foundItem.WorkItemTypeExistInTemplate = true;

						// With no work item mappings, only a basic template changes server links. For
						// any other template type the node is only moved in the metadata.
						if ((smartDocsTemplate.WIMappings == null) || (smartDocsTemplate.WIMappings.Count == 0))
						{
							// The template type comes from the new type path; only the basic type
							// touches server links in this branch.
							var childrenHereachy = GetChildrenHierarchy(foundItem.ParentTypePath, smartDocsTemplate, null, "", workItemTypes);
							if (childrenHereachy.TemplateType == CONST_TEMPLATE_BASIC_TYPE)
							{
								var ticks = DateTime.Now.Ticks;
								// The old parent's element is looked up while
								// dragableSection.ParentId still holds the old parent id, before
								// it is changed below.
								var parentServerElement = serverElementBases.ToList().Find(t => t != null && t.Id == dragableSection.ParentId);
								IServerElementBase[] parentServerElementBases = new[] { parentServerElement };

								// The new link is created only after the old one is removed
								// successfully, and not at all when the target is a ghost link; a
								// failed removal leaves ParentId unchanged.
								if (RemoveWorkItemLink(dragableSection, foundItem, null, parentServerElementBases))
								{
									dragableSection.ParentId = targetSection.Id;

									if (!targetSection.IsGhostLink)
									{
										var tempParentServerElement = serverElementBases.ToList().Find(t => t != null && t.Id == dragableSection.ParentId);
										var currentServerElement = serverElementBases.ToList().Find(t => t != null && t.Id == dragableSection.Id);
										IServerElementBase[] newServerElementBases = new[] { tempParentServerElement, currentServerElement };
										CreateLinkBetweenWorkItems(dragableSection, smartDocsMetaInfo, smartDocsTemplate, foundItem, null, newServerElementBases, workItemTypes);
									}
								}
								ticks = (DateTime.Now.Ticks - ticks);
								DebugLogger.LogInfo($"***Time taken to perform Remove and Create Link: {new System.DateTime(ticks).Minute}mins and {new System.DateTime(ticks).Second}secs and {new System.DateTime(ticks).Millisecond} milliseconds.");
							}

							// Only INSIDE (append at the end) and BEFORE (insert at the target
							// section's Index) put the node into the target's children.
							switch (dragType)
							{
								case DragType.INSIDE:
									{
										targetItem.Children.Add(foundItem);
									}
									break;
								case DragType.BEFORE:
									{
										targetItem.Children.Insert(targetSection.Index, foundItem);
									}
									break;
							}

							// Old and new parents both have their children's metadata refreshed,
							// with results appended to the same collection.
							UpdateSiblingsMetaInfo(parentItem, ref tfsLinksMetaInfo);
							UpdateSiblingsMetaInfo(targetItem, ref tfsLinksMetaInfo);
						}
						else
						{
							// With work item mappings, the hierarchy for the new type path is
							// resolved using the dragged section's TypeGuid.
							var currentHierarchy = GetChildrenHierarchy(foundItem.ParentTypePath, smartDocsTemplate, null, dragableSection.TypeGuid);

							var wiMapping = currentHierarchy.links.Find(m => m.wiType == foundItem.Type);

							// A ghost node is skipped; otherwise its link is removed from the
							// ancestor that FindNonGhostParent returns, searching from the old
							// parent.
							if (!foundItem.IsGhostLink)
							{
								var parent = FindNonGhostParent(parentItem, metaInfos, smartDocsTemplate);
								if (parent != null)
								{
									var parentServerElement = serverElementBases.ToList().Find(t => t != null && t.Id == parent.Id);
									IServerElementBase[] parentServerElementBases = new[] { parentServerElement };
									RemoveWorkItemLink(dragableSection, foundItem, parent, parentServerElementBases);
								}
							}
							// Ghost flag and TypeGuid are re-derived for the new position: first
							// from a link mapping of the node's type, else from the hierarchy
							// itself when its type matches, else left as they were.
							if (wiMapping != null)
							{
								foundItem.IsGhostLink = wiMapping.isGhostLink;
								foundItem.TypeGuid = wiMapping.wiTypeGuid;
							}
							else if (currentHierarchy.wiType == foundItem.Type)
							{
								foundItem.IsGhostLink = currentHierarchy.isGhostLink;
								foundItem.TypeGuid = currentHierarchy.wiTypeGuid;
							}
							if (!foundItem.IsGhostLink)
							{
								// targetSection is overwritten with the moved node's identity so
								// CreateLinkBetweenWorkItems links the moved node; its Index and
								// FilePath are not touched and are still used below.
								targetSection.TypeGuid = foundItem.TypeGuid;
								targetSection.ParentTypePath = foundItem.ParentTypePath;
								targetSection.ParentId = foundItem.ParentId;
								targetSection.Id = foundItem.Id;

								var parent = FindNonGhostParent(targetItem, metaInfos, smartDocsTemplate);
								if (parent != null)
								{
									var parentServerElement = serverElementBases.ToList().Find(t => t != null && t.Id == parent.Id);
									var currentServerElement = serverElementBases.ToList().Find(t => t != null && t.Id == targetSection.Id);

									IServerElementBase[] parentServerElementBases = new[] { parentServerElement, currentServerElement };
									CreateLinkBetweenWorkItems(targetSection, smartDocsMetaInfo, smartDocsTemplate, foundItem, parent, parentServerElementBases, workItemTypes);
								}
							}

							// The moved subtree is collected so only server elements belonging to
							// it are passed on.
							var childrenMetaInfos = new List<SmartDocsMetaInfo>();
							SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(foundItem, ref childrenMetaInfos);

							int[] wiIds = childrenMetaInfos.Select(o => o.Id).ToArray();
							IServerElementBase[] serverElements = serverElementBases.Where(t => t != null && wiIds.Contains(t.Id)).ToArray();

							switch (dragType)
							{
								case DragType.INSIDE:
									{
										targetItem.Children.Add(foundItem);
									}
									break;
								case DragType.BEFORE:
									{
										targetItem.Children.Insert(targetSection.Index, foundItem);
									}
									break;
							}

							UpdateSiblingsMetaInfo(parentItem, ref tfsLinksMetaInfo);
							UpdateSiblingsMetaInfo(targetItem, ref tfsLinksMetaInfo);


							var hierarchy = new List<SmartDocsHierarchyLinks>();
							// A further pass over the moved node itself, with template and server
							// elements, fills the hierarchy list with link additions and removals.
							UpdateSiblingsMetaInfo(foundItem, ref tfsLinksMetaInfo, true, smartDocsTemplate, serverElements, metaInfos, hierarchy);

							if (hierarchy.Count > 0)
							{
								// Performed in the background; this method returns without waiting
								// for it.
								PerformSmartDocsHierarchyLinksOperation(hierarchy, targetSection.FilePath);
							}
						}
					}
				}
			}

			DebugLogger.LogEnd("SmartDocsRepository", nameof(DragDropSection));

			return tfsLinksMetaInfo;
		}

		/// <summary>
		/// Reorders the dragged node inside its own parent. Same parent: source is Index - 1, and
		/// the destination is the target Index when moving up, or Index - 1 when moving down; e.g.
		/// dragged 5 onto 2 gives MoveItem(4, 2), dragged 2 onto 5 gives MoveItem(1, 4). Dropping
		/// on its own parent moves it to position 0.
		/// </summary>
		private SmartDocsMetaInfoCollection DragDropChangeOrder(SmartDocsSection dragableSection, SmartDocsSection targetSection, SmartDocsMetaInfo smartDocsMetaInfo)
		{
			DebugLogger.LogDebug($"{nameof(SmartDocsRepository)}.{nameof(DragDropChangeOrder)}::Start");
			var tfsLinksMetaInfo = new SmartDocsMetaInfoCollection();

			try
			{
				if (dragableSection != null && targetSection != null && smartDocsMetaInfo != null)
				{
					var parentItem = FindParent(dragableSection, smartDocsMetaInfo);
					SmartDocsMetaInfo targetItem = null;
					if (dragableSection.ParentId == targetSection.ParentId)
					{
						targetItem = parentItem.Children.Find(dragItem => dragItem.Id == targetSection.Id);
						if (dragableSection.Index > targetSection.Index)
						{
							MoveItem(parentItem.Children, dragableSection.Index - 1, targetSection.Index);
						}
						else
						{
							MoveItem(parentItem.Children, dragableSection.Index - 1, targetSection.Index - 1);
						}
					}
					else if (dragableSection.ParentId == targetSection.Id)
					{
						targetItem = parentItem.Children.FirstOrDefault();
						MoveItem(parentItem.Children, dragableSection.Index - 1, 0);
					}

					// Sibling metadata is refreshed only when the dragged node is still among the
					// children and a target item was resolved; any other case, and any logged
					// exception, returns an empty collection.
					if (parentItem.Children != null &&
					    parentItem.Children.Find(dragItem => dragItem.Id == dragableSection.Id) != null &&
					    targetItem != null)
					{
						UpdateSiblingsMetaInfo(parentItem, ref tfsLinksMetaInfo);
					}
				}
			}
			catch (Exception e)
			{
				DebugLogger.LogError(e);
			}

			DebugLogger.LogDebug($"{nameof(SmartDocsRepository)}.{nameof(DragDropChangeOrder)}::End");

			return tfsLinksMetaInfo;
		}

		/// <summary>
		/// Starts a task and returns at once, so callers get no completion or error signal;
		/// failures are only logged. Add entries create a parent/child link, Remove entries delete
		/// the child's id from the parent element's links.
		/// </summary>
		public void PerformSmartDocsHierarchyLinksOperation(List<SmartDocsHierarchyLinks> hierarchy, string filePath)
		{
			var task = new Task(() =>
			{
				DebugLogger.LogStart("SmartDocsRepository", nameof(PerformSmartDocsHierarchyLinksOperation));
				try
				{
					bool isSmartDocsFileNeedsToUpdate = false;

					// The file is loaded inside the task, so it reflects the stored state at the
					// time the task runs.
					var smartDocsFile = GetSmartDocFileModel(filePath, false);

					if (hierarchy != null && hierarchy.Count > 0)
					{
						foreach (var link in hierarchy)
						{
							if (link.LinkOperation == SmartDocsHierarchyLinkOp.Add)
							{
								isSmartDocsFileNeedsToUpdate = true;
								CreateLinkBetweenParentChild(smartDocsFile.Template, link.ChildMetaInfo, link.DataItem, link.ParentServerElement, link.ChildServerElement, false);
							}
							if (link.LinkOperation == SmartDocsHierarchyLinkOp.Remove)
							{
								link.ParentServerElement.DeleteLinks(new List<int> { link.ChildMetaInfo.Id });
							}
						}

						// The file is checked in only when at least one Add ran; removals alone do
						// not rewrite it.
						if (isSmartDocsFileNeedsToUpdate)
						{
							CheckInSmartDocsFile(smartDocsFile, filePath, false);
						}
					}
				}
				catch (Exception e)
				{
					DebugLogger.LogError(e);
				}
				DebugLogger.LogEnd("SmartDocsRepository", nameof(PerformSmartDocsHierarchyLinksOperation));
			});
			task.Start();
		}

		#endregion Private

		#region Public

		/// <summary>
		/// Returns TemplateNotFound when there is no resource repository or the file cannot be
		/// loaded, and TemplateGuidNotFound when the file's template has no guid. Otherwise "My
		/// Meta Templates" is searched first and "My Templates" only after that fails and only if
		/// it has entries.
		/// </summary>
		public WAStatusCode UpdateTemplate(string filePath)
		{
			DebugLogger.LogDebug($"{nameof(SmartDocsRepository)}.{nameof(UpdateTemplate)}::Start");
			var startTicks = DateTime.Now.Ticks;
			WAStatusCode ret = WAStatusCode.TemplateNotFound;
			try
			{
				if (mResourceRepository != null)
				{
					SmartDocsFile smartDocsFile = GetSmartDocFileModel(filePath, false);

					if (smartDocsFile != null)
					{
						if (string.IsNullOrEmpty(smartDocsFile.Template.TemplateGuid))
						{
							ret = WAStatusCode.TemplateGuidNotFound;
							return ret;
						}

						var templateFiles = new TemplateFileCollection();
						templateFiles = mResourceRepository.GetTemplateFiles(FileType.PORTFOLIO_GENERICDOCUMENT, "My Meta Templates", true, true);
						var templateName = "";
						ret = FindAndUpdateTemplate(templateFiles, filePath, smartDocsFile, out templateName);
						if (ret != WAStatusCode.SmartDocsTemplatesUpdateSuccess)
						{
							templateFiles = mResourceRepository.GetTemplateFiles(FileType.PORTFOLIO_GENERICDOCUMENT, "My Templates", true, true);
							if (templateFiles.Count > 0)
							{
								ret = FindAndUpdateTemplate(templateFiles, filePath, smartDocsFile, out templateName);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				DebugLogger.LogError(e);
			}
			var endTicks = DateTime.Now.Ticks;
			var ticks = (endTicks - startTicks);
			DebugLogger.LogInfo($"***Time taken to perform Update template: {new System.DateTime(ticks).Minute}mins and {new System.DateTime(ticks).Second}secs and {new System.DateTime(ticks).Millisecond} milliseconds.");

			DebugLogger.LogDebug($"{nameof(SmartDocsRepository)}.{nameof(UpdateTemplate)}::End");
			return ret;
		}

		/// <summary>
		/// Applies the stored template to many files in parallel. The three template collections
		/// are fetched once and shared read-only by all tasks. Files that cannot be loaded add no
		/// status, and statuses arrive in completion order, not input order.
		/// </summary>
		public List<UpdateTemplateStatus> UpdateAllTemplate(List<string> filePaths)
		{
			DebugLogger.LogDebug($"{nameof(SmartDocsRepository)}.{nameof(UpdateAllTemplate)}::Start");
			var statuses = new List<UpdateTemplateStatus>();
			try
			{
				if (mResourceRepository != null)
				{
					var basicTemplateFiles =
						mResourceRepository.GetTemplateFiles(FileType.PORTFOLIO_GENERICDOCUMENT, CONST_TEMPLATE_BASIC_TYPE, true, true);
					var metaTempalteFiles =
						mResourceRepository.GetTemplateFiles(FileType.PORTFOLIO_GENERICDOCUMENT, "My Meta Templates", true, true);
					var documentTempalteFiles =
						mResourceRepository.GetTemplateFiles(FileType.PORTFOLIO_GENERICDOCUMENT, "Document Templates", true, true);

					// Paths are split into pages of five, e.g. 12 paths give pages of 5, 5 and 2,
					// one task per page.
					int pageSize = 5;
					int count = filePaths.Count;
					var pagedPaths = new List<string[]>();
					var tasks = new List<Task>();

					for (int i = 0; i < count; i += pageSize)
					{
						// The length is capped at count - i, so the last page takes only the rest;
						// for i = 10 and count 12 it takes 2.
						var tasksResult = filePaths.ToList().GetRange(i, Math.Min(pageSize, count - i));
						pagedPaths.Add(tasksResult.ToArray());
					}
					for (int i = 0; i < pagedPaths.Count; i++)
					{
						// The page is copied into a loop-local variable so each task's closure
						// gets its own page.
						var paths = pagedPaths[i];
						var task = new Task(() =>
						{
							for (int j = 0; j < paths.Length; j++)
							{
								var filePath = paths[j];
								var smartDocsFile = GetSmartDocFileModel(filePath, false);

								if (smartDocsFile != null)
								{
									WAStatusCode ret;
									if (string.IsNullOrEmpty(smartDocsFile.Template.TemplateGuid))
									{
										ret = WAStatusCode.TemplateGuidNotFound;
										var scItemStatus = this.mResourceRepository.GetScItem(filePath, FileType.PORTFOLIO_GENERICDOCUMENT.ToString());
										// Tasks add results concurrently, so every write to
										// statuses is done under a lock on the list.
										lock (statuses)
										{
											statuses.Add(new UpdateTemplateStatus() { StatusCode = ret, SmartDocFileName = scItemStatus.Name });
										}
									}
									else
									{
										string templateName = string.Empty;
										// Search order is basic, then meta, then document
										// templates; each later group is tried only if the
										// previous one did not succeed and the group is not empty.
										ret = FindAndUpdateTemplate(basicTemplateFiles, filePath, smartDocsFile, out templateName);
										if (ret != WAStatusCode.SmartDocsTemplatesUpdateSuccess)
										{
											if (metaTempalteFiles.Count > 0)
											{
												ret = FindAndUpdateTemplate(metaTempalteFiles, filePath, smartDocsFile, out templateName);
											}
											if (ret != WAStatusCode.SmartDocsTemplatesUpdateSuccess && documentTempalteFiles.Count > 0)
											{
												ret = FindAndUpdateTemplate(documentTempalteFiles, filePath, smartDocsFile, out templateName);
											}
										}
										var scItem = this.mResourceRepository.GetScItem(filePath, FileType.PORTFOLIO_GENERICDOCUMENT.ToString());
										lock (statuses)
										{
											statuses.Add(new UpdateTemplateStatus()
											{ StatusCode = ret, SmartDocFileName = scItem.Name, TemplateName = templateName });
										}
									}
								}
							}
						});
						tasks.Add(task);
					}
					// Runs the page tasks with 20 passed as the pool argument and blocks until the
					// pool task finishes.
					var poolTask = CommonUtility.RunTaskPool(tasks, 20);
					poolTask.Wait();
				}
			}
			catch (Exception e)
			{
				DebugLogger.LogError(e);
			}
			DebugLogger.LogDebug($"{nameof(SmartDocsRepository)}.{nameof(UpdateAllTemplate)}::End");
			return statuses;
		}

		public void AddTemplateFileCopiesInBulkToMongo(ScItemCollection scItems)
		{

		}

		/// <summary>
		/// Copies the Template from the serialized file in info.FileData into every listed file
		/// that loads and checks each one in. The returned code reflects only the last file
		/// processed, so an earlier failed check-in can be reported as success; an empty path list
		/// returns TemplateNotFound.
		/// </summary>
		public WAStatusCode ChangeTemplate(ChangeTemplateInfo info)
		{
			DebugLogger.LogDebug($"{nameof(SmartDocsRepository)}.{nameof(ChangeTemplate)}::Start");
			WAStatusCode ret = WAStatusCode.TemplateNotFound;
			try
			{
				var sourceSmartDocsFile = JsonConvert.DeserializeObject<SmartDocsFile>(info.FileData);
				var relServerPaths = info.RelServerPaths;
				if (relServerPaths.Count > 0)
				{
					foreach (var relServerPath in relServerPaths)
					{
						var smartDocsFile = GetSmartDocFileModel(relServerPath, false);
						if (smartDocsFile != null)
						{
							smartDocsFile.Template = sourceSmartDocsFile.Template;
							var serializedSmartDocsFile = JsonConvert.SerializeObject(smartDocsFile);
							using (var smartDocsFileStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(serializedSmartDocsFile)))
							{
								// A check-in result of -1 is treated as failure.
								if (mResourceRepository.CheckInFile(relServerPath, smartDocsFileStream, FileType.PORTFOLIO_GENERICDOCUMENT.ToString()) != -1)
								{
									ret = WAStatusCode.SmartDocsTemplateChangeSuccess;
								}
								else
								{
									ret = WAStatusCode.TemplateNotFound;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				DebugLogger.LogError(e);
			}
			DebugLogger.LogDebug($"{nameof(SmartDocsRepository)}.{nameof(ChangeTemplate)}::End");
			return ret;
		}

		#endregion /Public

		/// <summary>
		/// Walks the template collection depth-first, stopping at the first template whose guid
		/// matches the file's. Entries with content are parsed as SmartDocsFile; entries without
		/// content are searched recursively if they are folders. No match returns
		/// TemplateGuidMismatch once any entry was examined, and TemplateNotFound for an empty
		/// collection.
		/// </summary>
		private WAStatusCode FindAndUpdateTemplate(TemplateFileCollection templateFileCollection, string filePath, SmartDocsFile smartDocsFile, out string templateName)
		{
			WAStatusCode ret = WAStatusCode.TemplateNotFound;
			templateName = string.Empty;

			try
			{
				foreach (var template in templateFileCollection)
				{
					if (!string.IsNullOrEmpty(template.FileContent))
					{
						SmartDocsFile fileObj =
										Newtonsoft.Json.JsonConvert.DeserializeObject(template.FileContent, typeof(SmartDocsFile)) as
												SmartDocsFile;

						if ((fileObj != null) && (fileObj.Template != null) &&
							!string.IsNullOrEmpty(fileObj.Template.TemplateGuid))
						{
							// Guids are compared with the current culture's string comparison.
							if (string.Compare(fileObj.Template.TemplateGuid, smartDocsFile.Template.TemplateGuid, StringComparison.CurrentCulture) == 0)
							{
								// On a match the file takes the whole template object and is
								// checked in as indented JSON.
								smartDocsFile.Template = fileObj.Template;
								var serializedSmartDocsFile = JsonConvert.SerializeObject(smartDocsFile, Newtonsoft.Json.Formatting.Indented);
								using (var templateFileStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(serializedSmartDocsFile)))
								{
									if (mResourceRepository.CheckInFile(filePath, templateFileStream, FileType.PORTFOLIO_GENERICDOCUMENT.ToString()) != -1)
									{
										ret = WAStatusCode.SmartDocsTemplatesUpdateSuccess;
									}
								}
								// The name is set and the search stops even if the check-in
								// failed; in that case the code is still the earlier non-success
								// value.
								templateName = template.Name;
								return ret;
							}
							else
							{
								ret = WAStatusCode.TemplateGuidMismatch;
							}
						}
						else
						{
							ret = WAStatusCode.TemplateGuidMismatch;
						}
					}
					else
					{
						var templateFolder = template as TemplateFolder;
						if (templateFolder != null)
						{
							// The recursive call resets templateName to empty at its start, so a
							// folder without a match leaves it empty, and its result becomes ret
							// while the loop continues.
							ret = FindAndUpdateTemplate(templateFolder.Children, filePath, smartDocsFile, out templateName);
							if (ret == WAStatusCode.SmartDocsTemplatesUpdateSuccess)
							{
								return ret;
							}
						}
						else
						{
							ret = WAStatusCode.TemplateGuidMismatch;
						}
					}
				}
			}
			catch (Exception e)
			{
				DebugLogger.LogError(e);
			}
			return ret;
		}
	}
}

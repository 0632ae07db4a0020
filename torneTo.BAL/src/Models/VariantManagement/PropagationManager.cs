/*
 * Adds or removes a work item in a target version package, loaded through RevModelController and
 * saved through the persistence server. The parent path, and on delete the item's path too, is
 * first rebased onto the package root by UpdatePath. A rebased parent equal to the root path means
 * the item belongs in RootItems; otherwise it hangs off a parent through a RevLink in Items. The
 * public Perform methods check the propagation flags, call the private propagation method and wrap
 * its bool or exception in an OperationResult.
 */
using Integration.Mongo.RevisionLink;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.BAL.Models.VariantManagement
{
	internal class PropagationManager
	{
		private IPersistenceServer mPersistenceServer;
		private string mTargetPackageId;
		private RevWorkItemInfo mContextWorkItem;
		private RevPropagationType mPropagationType;
		/// <summary>
		/// Parent path as given by the caller; it is rebased onto the target package root before
		/// any comparison.
		/// </summary>
		private string mParentPath;
		private string mLinkType;

		private RevWIFieldsDetailMode mRevWiFieldsDetailMode = RevWIFieldsDetailMode.AllFields;

		/// <summary>
		/// linkType may be null; it is used only as the LinkType of a link created by PropagateAdd.
		/// </summary>
		public PropagationManager(RevWIFieldsDetailMode revWiFieldsDetailMode, IPersistenceServer persistenceServer,string targetPackageId, RevWorkItemInfo contextWorkItem, RevPropagationType propagationType, string parentPath, string linkType = null)
		{
			mRevWiFieldsDetailMode = revWiFieldsDetailMode;
			mPersistenceServer = persistenceServer;
			mTargetPackageId = targetPackageId;
			mContextWorkItem = contextWorkItem;
			mPropagationType = propagationType;
			mParentPath = parentPath;
			mLinkType = linkType;
		}

		/// <summary>
		/// Runs for Add or SmartSwitchSwap. A Success result carries PropagateAdd's bool, which is
		/// false when no parent was found, and an exception becomes a Failed result holding it.
		/// </summary>
		public OperationResult PerformAdd()
		{
			OperationResult result;
			bool added = false;
			try
			{
				if (mPropagationType.HasFlag(RevPropagationType.Add) || mPropagationType.HasFlag(RevPropagationType.SmartSwitchSwap))
				{
					added = PropagateAdd();
					result = new OperationResult(OperationStatusTypes.Success, added);
				}
				else
				{
					result = new OperationResult(OperationStatusTypes.Failed, "Propagation type is not Add.");
				}
			}
			catch (Exception ex)
			{
				result = new OperationResult(OperationStatusTypes.Failed, null, ex);
			}
			return result;
		}

		/// <summary>
		/// Runs for Delete or SmartSwitchSwap; on Success the tag is true, since PropagateDelete
		/// throws rather than returning false.
		/// </summary>
		public OperationResult PerformDelete()
		{
			OperationResult result;
			bool deleted = false;
			try
			{
				if (mPropagationType.HasFlag(RevPropagationType.Delete) || mPropagationType.HasFlag(RevPropagationType.SmartSwitchSwap))
				{
					deleted = PropagateDelete();
					result = new OperationResult(OperationStatusTypes.Success, deleted);
				}
				else
				{
					result = new OperationResult(OperationStatusTypes.Failed, "Propagation type is not Delete.");
				}
			}
			catch (Exception ex)
			{
				result = new OperationResult(OperationStatusTypes.Failed, null, ex);
			}
			return result;
		}

		public OperationResult PerformVariantCreateReplace()
		{
			OperationResult result;
			bool deleted = false;
			try
			{
				if (mPropagationType.HasFlag(RevPropagationType.VariantCreateReplace))
				{
					result = new OperationResult(OperationStatusTypes.Success, deleted);
				}
				else
				{
					result = new OperationResult(OperationStatusTypes.Failed, "Propagation type is not VariantCreateReplace.");
				}
			}
			catch (Exception ex)
			{
				result = new OperationResult(OperationStatusTypes.Failed, null, ex);
			}
			return result;
		}

		/// <summary>
		/// Returns true when the item ends up under its parent, whether newly attached or already
		/// there, and false when the parent path matches nothing. The package is written only when
		/// something new was attached.
		/// </summary>
		private bool PropagateAdd()
		{
			bool added = false;
			try
			{
				bool shouldUpdate = false;
				// The collectionId setting must parse as a Guid; a FormatException here surfaces
				// from PerformAdd as a Failed result.
				RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), "", "", "", "");

				OperationResult result = revModelController.GetVersionPackage(null, null, mTargetPackageId);
				if (result.OperationStatus != OperationStatusTypes.Success || result.Tag == null)
				{
					string logErrorMessage = "Error: Failed to get version package.";
					DebugLogger.LogError(logErrorMessage);
					throw new Exception(logErrorMessage);
				}

				RevVersionPackage versionPackage = result.Tag as RevVersionPackage;

				// Example: root "Pkg" and parent "Src\Root" rebase to "Pkg", so the item goes into
				// RootItems; "Src\Root\Ch1" rebases to "Pkg\Root\Ch1" and is looked up as a
				// parent.
				string parentPath = UpdatePath(versionPackage.PackageRoot.Path, mParentPath);
				if (versionPackage.PackageRoot.Path == parentPath)
				{
					mContextWorkItem.ParentPath = versionPackage.PackageRoot.Path;
					// Equals on RevWorkItemInfo keeps the root list free of duplicates; an
					// existing entry still counts as added but triggers no write.
					if (versionPackage.RootItems.Find(info => info.Equals(mContextWorkItem)) == null)
					{
						versionPackage.RootItems.Add(mContextWorkItem);
						shouldUpdate = true;
					}
					added = true;
				}
				else
				{
					RevWorkItemInfo parentWorkItem = null;
					// The parent is looked up among root items first, then among link sources, then
					// among link targets. If none matches, nothing is added and false is returned.
					RevWorkItemInfo matchingWorkItem = versionPackage.RootItems.Find(rt => rt.Path == parentPath);
					if (matchingWorkItem == null)
					{
						RevLink matchingLink = versionPackage.Items.ToList().Find(link => link.FromWorkItem.Path == parentPath);
						if (matchingLink != null)
						{
							parentWorkItem = matchingLink.FromWorkItem;
						}
						else
						{
							RevLink matchingTargetLink = versionPackage.Items.ToList().Find(link => link.ToWorkItem.Path == parentPath);
							if (matchingTargetLink != null)
							{
								parentWorkItem = matchingTargetLink.ToWorkItem;
							}
						}
					}
					else
					{
						parentWorkItem = matchingWorkItem;
					}

					if (parentWorkItem != null)
					{
						mContextWorkItem.ParentPath = parentWorkItem.Path;

						// A link with the same parent and child already present is not added
						// again, so repeating the call is harmless.
						if (versionPackage.Items.Find(link => link.FromWorkItem.Equals(parentWorkItem) && link.ToWorkItem.Equals(mContextWorkItem)) == null)
						{
							// The source is a new RevWorkItemInfo filled from the parent's fields,
							// while the target is the context item object itself.
							RevLink link = new RevLink()
							{
								Id = Guid.NewGuid().ToString(),
								FromWorkItem = new RevWorkItemInfo()
								{
									IsLive = parentWorkItem.IsLive,
									ParentPath = parentWorkItem.ParentPath,
									SmartDocsIndex = parentWorkItem.SmartDocsIndex,
									Type = parentWorkItem.Type,
									WorkItemId = parentWorkItem.WorkItemId,
									WorkItemRev = parentWorkItem.WorkItemRev,
									WorkItemUpdateId = parentWorkItem.WorkItemUpdateId
								},
								ToWorkItem = mContextWorkItem,
								LinkType = mLinkType
							};
							versionPackage.Items.Add(link);
							shouldUpdate = true;
						}
						added = true;
					}
				}

				if ((added && shouldUpdate))
				{
					// A non-live item is locked against its SmartDocs template item, and the links
					// and variants the lock returns are appended so they are saved in the same
					// UpdatePackage call.
					if (!(mContextWorkItem.IsLive))
					{
						SmartDocsTemplate template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, versionPackage.Template, versionPackage.Id, revModelController);
						SmartDocsTemplateItem templateItem = VariantManagementUtility.GetSmartDocsTemplateItem(versionPackage, template, mContextWorkItem);

						var lockedWorkItemsInfo = VariantManagementUtility.LockRevWorkItems(mRevWiFieldsDetailMode, mPersistenceServer, new Dictionary<RevWorkItemInfo, SmartDocsTemplateItem>()
						{
							{ mContextWorkItem, templateItem }
						}, versionPackage.Template, versionPackage.PackageVariants, versionPackage.Id, revModelController);

						versionPackage.Items.AddRange(lockedWorkItemsInfo.Item1);
						versionPackage.PackageVariants.AddRange(lockedWorkItemsInfo.Item2);
					}

					result = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
					if (result.OperationStatus != OperationStatusTypes.Success)
					{
						throw new Exception($"Failed to update indexes.");
					}
				}
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
				throw ex;
			}
			return added;
		}

		/// <summary>
		/// Any missing item or failed write throws, so a normal return always yields true. Writes
		/// happen in stages, so earlier changes stay saved if a later step fails.
		/// </summary>
		private bool PropagateDelete()
		{
			bool deleted = false;
			try
			{
				RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()), "", "", "", "");
				OperationResult result = revModelController.GetVersionPackage(null, null, mTargetPackageId);
				if (result.OperationStatus != OperationStatusTypes.Success || result.Tag == null)
				{
					string logErrorMessage = "Error: Failed to get version package.";
					DebugLogger.LogError(logErrorMessage);
					throw new Exception(logErrorMessage);
				}

				RevVersionPackage versionPackage = result.Tag as RevVersionPackage;

				string parentPath = UpdatePath(versionPackage.PackageRoot.Path, mParentPath);
				// The item path is rebased like the parent path so both compare against paths
				// stored in this package.
				string contextPath = UpdatePath(versionPackage.PackageRoot.Path, mContextWorkItem.Path);
				if (versionPackage.PackageRoot.Path == parentPath)
				{
					var rootWorkItem = versionPackage.RootItems.Find(rt => rt.Path == contextPath);
					if (rootWorkItem == null)
					{
						throw new Exception($"Failed to get root work item.");
					}

					versionPackage.RootItems.Remove(rootWorkItem);
					// The root item is saved as removed before its links are collected; a later
					// failure leaves that removal in place.
					result = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
					if (result.OperationStatus != OperationStatusTypes.Success)
					{
						throw new Exception($"Failed to update package.");
					}


					List<string> linksToRemoveList = new List<string>();
					// Each link leaving the removed root is expanded by CollectLinksToRemove, and
					// all gathered ids are removed in one call.
					versionPackage.Items.ToList().FindAll(link => link.FromWorkItem.Equals(rootWorkItem)).ForEach(link =>
					{
						var linksToRemove = VariantManagementUtility.CollectLinksToRemove(versionPackage, link);
						linksToRemoveList.AddRange(linksToRemove);
					});
					result = VariantManagementUtility.RemoveLinksFromPackage(versionPackage, linksToRemoveList, mPersistenceServer);
					if (result.OperationStatus != OperationStatusTypes.Success)
					{
						throw new Exception($"Failed to remove links.");
					}

					// Closes the gap in root ordering: removing index 3 turns later roots 4 and 5
					// into 3 and 4. The test reads the context item's index, but the comparison
					// uses the stored root's index.
					if (mContextWorkItem.SmartDocsIndex > 0)
					{
						versionPackage.RootItems.ForEach(info =>
						{
							if (info.SmartDocsIndex > rootWorkItem.SmartDocsIndex)
								info.SmartDocsIndex--;
						});

						result = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
						if (result.OperationStatus != OperationStatusTypes.Success)
						{
							throw new Exception($"Failed to update indexes.");
						}
					}
					deleted = true;
				}
				else
				{
					// Matches on both rebased paths, so only the link from this exact parent to
					// this item is removed.
					RevLink linkToParent = versionPackage.Items.ToList().Find(link => link.FromWorkItem.Path == parentPath && link.ToWorkItem.Path == contextPath);
					if (linkToParent == null)
					{
						throw new Exception($"Failed to find relation.");
					}
					versionPackage.Items.Remove(linkToParent);
					result = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
					if (result.OperationStatus != OperationStatusTypes.Success)
					{
						throw new Exception($"Failed to update package.");
					}

					List<string> linksToRemoveList = new List<string>();
					// Links leaving the removed child, and whatever CollectLinksToRemove gathers
					// from them, are dropped with it.
					versionPackage.Items.ToList().FindAll(link => link.FromWorkItem.Equals(linkToParent.ToWorkItem)).ForEach(link =>
					{
						var linksToRemove = VariantManagementUtility.CollectLinksToRemove(versionPackage, link);
						linksToRemoveList.AddRange(linksToRemove);
					});
					result = VariantManagementUtility.RemoveLinksFromPackage(versionPackage, linksToRemoveList, mPersistenceServer);
					if (result.OperationStatus != OperationStatusTypes.Success)
					{
						throw new Exception($"Failed to remove links.");
					}

					if (mContextWorkItem.SmartDocsIndex > 0)
					{
						// Siblings are the link targets whose ParentPath is the rebased parent;
						// those after the removed child move up by one.
						versionPackage.Items.FindAll(link => link.ToWorkItem.ParentPath == parentPath).ForEach(link =>
						{
							if (link.ToWorkItem.SmartDocsIndex > linkToParent.ToWorkItem.SmartDocsIndex)
								link.ToWorkItem.SmartDocsIndex--;
						});
						result = mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
						if (result.OperationStatus != OperationStatusTypes.Success)
						{
							throw new Exception($"Failed to update indexes.");
						}
					}
					deleted = true;
				}
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
				throw ex;
			}
			return deleted;
		}

		/// <summary>
		/// Drops everything up to and including the first backslash at or after index 2, then
		/// prefixes the root path. Example: root "Pkg" and "Src\Doc\Item" give "Pkg\Doc\Item". With
		/// no such backslash, IndexOf gives -1, nothing is removed, and the root path alone is
		/// returned. A path shorter than two characters makes IndexOf throw.
		/// </summary>
		private string UpdatePath(string rootPackagePath, string path)
		{
			string updatedPath = path.Remove(0, path.IndexOf('\\', 2) + 1);
			if (updatedPath == path)
			{
				updatedPath = rootPackagePath;
			}
			else
			{
				updatedPath = rootPackagePath + "\\" + updatedPath;
			}
			return updatedPath; 
		}
	}
}

namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;
    using System.ServiceModel.Web;
    using MessagePack;

    /// <summary>
    /// This is a repository locking content, artifact and other object of folder.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "ScItemCollection", Namespace = "")]
    public class ScItemCollection : List<ScItem>
    {
        /// <summary>
        /// Method to add a new ScItem to the parent by parent's path.
        /// </summary>
        /// <param name="newItem"> ScItem object to add in collection.</param>
        /// <param name="parentRelServerPath">Parent's relative server path.</param>
        /// <returns>Returns true only, if the item is successfully added to collection.</returns>
        public bool AddScItemToParent(ScItem newItem, string parentRelServerPath)
        {
            var result = false;

            ScItemCollection refScItemsCollection = this;
            // Only the exact string "/" adds to the top level; the new item's own paths are not
            // checked against its parent.
            if (parentRelServerPath == "/")
            {
                refScItemsCollection.Add(newItem);
                result = true;
            }
            else
            {
                var parent = this.FindScItemUsingServerPath(parentRelServerPath);
                // FindScItemUsingServerPath returns null for a path that does not exist, in which
                // case nothing is added.
                if (parent != null && parent.IsFolder)
                {
                    if (parent is ScFolderItem parentFolder)
                    {
                        if (parentFolder.Children == null)
                        {
                            parentFolder.Children = new ScItemCollection();
                        }

                        parentFolder.Children.Add(newItem);
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Method to check if an item is already exists in the destination path.
        /// </summary>
        /// <param name="scItem">ScItem object which needs to be checked.</param>
        /// <param name="parentRelServerPath">Parent's relative server path.</param>
        /// <returns>Returns only false by default or if no item found which matches the same ScItem properties.</returns>
        public OperationResult IsScItemExists(ScItem scItem, string parentRelServerPath)
        {
            var result = new OperationResult(OperationStatusTypes.Failed);
            ScItemCollection refScItemsCollection = this;
            // For a non-root parent, the search is confined to that parent's direct children; a
            // missing parent is reported as a successful "does not exist".
            if (parentRelServerPath != "/")
            {
                var parent = this.FindScItemUsingServerPath(parentRelServerPath) as ScFolderItem;
                if (parent == null)
                {
                    return new OperationResult(OperationStatusTypes.Success, false);
                }

                if (parent.Children == null)
                {
                    // This lookup creates an empty Children list on the parent as a side effect.
                    parent.Children = new ScItemCollection();
                }

                refScItemsCollection = parent.Children;
            }

            var exists = false;
            foreach (var item in refScItemsCollection)
            {
                if (item == null)
                {
                    continue;
                }

                if (scItem.IsFolder)
                {
                    // Folders are matched by full RelServerPath, so the comparison is
                    // case-sensitive and ordinal.
                    if (!item.IsFolder || scItem.RelServerPath != item.RelServerPath)
                    {
                        continue;
                    }
                    else
                    {
                        exists = true;
                        break;
                    }
                }
                else
                {
                    // Files are matched by name ignoring case together with an equal FileType,
                    // regardless of their paths.
                    if (item.IsFolder ||
                        !(scItem is ScFileItem fileItem &&
                        item is ScFileItem fileChild &&
                        string.Compare(fileItem.Name, fileChild.Name, StringComparison.CurrentCultureIgnoreCase) == 0 &&
                        fileItem.FileType == fileChild.FileType))
                    {
                        continue;
                    }
                    else
                    {
                        exists = true;
                        break; // silently break
                    }
                }
            }

            if (!exists)
            {
                return new OperationResult(OperationStatusTypes.Success, false);
            }

            return new OperationResult(OperationStatusTypes.Success, true);
        }

        /// <summary>
        /// Method to retrieve all items from current collection, converting all child collections into flat list.
        /// </summary>
        /// <returns>Returns a comprehensive list of ScItem objects converted from parent's collection.</returns>
        public ScItemCollection GetFlatCollection()
        {
            ScItemCollection refScItemsCollection = this;
            ScItemCollection flatScItemsCollection = new ScItemCollection();
            foreach (var scItem in refScItemsCollection)
            {
                if (scItem.IsFolder)
                {
                    // Folders are never added to the flat list themselves, only the files beneath
                    // them; a folder whose hasChildren is false is skipped even if its Children
                    // list has entries.
                    if (scItem.hasChildren)
                    {
                        this.ConvertChildCollection(scItem, flatScItemsCollection);
                    }
                }
                else
                {
                    flatScItemsCollection.Add(scItem);
                }
            }

            return flatScItemsCollection;
        }

        /// <summary>
        /// Method to rename a ScItem (folder/ artifact/ file) from the parent List.
        /// </summary>
        /// <param name="item">Rename item with new values.</param>
        /// <param name="relServerPath">Relative server path to the artifact/ file/ folder.</param>
        /// <param name="parentFolderPath">Relative server path to target parent's folder.</param>
        /// <param name="withWorkItemId">Rename option with relative path along with Work Item (artifacts).</param>
        /// <param name="scItemFileCollection">File collection to handle file renaming operation.</param>
        /// <returns>Returns true only, if ScItem rename operation is complete successfully without failure.</returns>
        public OperationResult RenameScItem(ScItem item, string relServerPath, string parentFolderPath, bool withWorkItemId, ref Dictionary<string, string> scItemFileCollection)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);

            torneTo.Web.Common.Entities.JobManagement.RenameJobResult jobRenameStatus;

            var extension = string.Empty;
            ScItem sourceScItem = null;
            var sourceScItemName = string.Empty;
            if (withWorkItemId)
            {
                // For work-item paths the last segment has the form "/<id>_<name>.<ext>";
                // splitting with a limit of 2 keeps any further underscores inside the name, e.g.
                // "/f/12_a_b.txt" gives "/12" and "a_b.txt", and the name looked up is "a_b".
                var indexOfSlash = relServerPath.LastIndexOf('/');
                var pathItems = relServerPath.Substring(indexOfSlash).Split(new char[] { '_' }, 2);
                if (pathItems.Count() > 1)
                {
                    sourceScItemName = Path.GetFileNameWithoutExtension(pathItems[1]);
                    // The lookup is by name within parentFolderPath, not by path, so the id prefix
                    // in the path does not need to match the item's id.
                    sourceScItem = this.FindScItemByName(sourceScItemName, parentFolderPath, this, item.IsFolder);
                }

                // With no underscore the whole last segment, including its leading "/", is passed
                // to GetFileNameWithoutExtension, which strips the slash, so "/readme.txt" gives
                // "readme".
                if (pathItems.Count() == 1)
                {
                    sourceScItemName = Path.GetFileNameWithoutExtension(pathItems[0]);
                    sourceScItem = this.FindScItemByName(sourceScItemName, parentFolderPath, this, item.IsFolder);
                }
            }
            else
            {
                sourceScItem = this.FindScItemUsingServerPath(relServerPath);
            }

            if (sourceScItem != null && sourceScItem.IsFolder == false)
            {
                extension = Path.GetExtension(relServerPath);
                var newFileName = item.Name + extension;
                var newRelServerPath = string.Empty;
                // A work-item path whose last segment has no underscore is renamed as a plain
                // path below; the collision search still runs by name for it.
                // Only the last path segment is tested, so underscores in folder names do not
                // pass this test.
                if (withWorkItemId && relServerPath.Substring(relServerPath.LastIndexOf('/')).Split(new char[] { '_' }, 2).Length > 1)
                {
                    var indexOfSlash = relServerPath.LastIndexOf('/');
                    // The id prefix is kept and the new name is appended after it, e.g.
                    // "/f/12_old.txt" renamed to "new" gives "/f/12_new.txt". The substring
                    // still begins with "/", so the slash is carried into the new file name.
                    newFileName = relServerPath.Substring(indexOfSlash).Split(new char[] { '_' }, 2)[0] + "_" + newFileName;
                    // Remove cuts the path at the last slash, and the new name, which already
                    // carries its own slash, is put back in its place.
                    newRelServerPath = relServerPath.Remove(indexOfSlash).Insert(indexOfSlash, newFileName);
                }
                else
                {
                    var indexOfSlash = relServerPath.LastIndexOf('/');
                    // Without a work-item id the new path is the old parent path plus "/" and the
                    // new name with the original extension, e.g. "/f/old.txt" renamed to "new"
                    // gives "/f/new.txt".
                    newRelServerPath = relServerPath.Remove(indexOfSlash).Insert(indexOfSlash, "/" + newFileName);
                }

                // When the new path differs from the old one only in letter case, a
                // case-insensitive search would find the item being renamed and report it as a
                // collision. Switching to a case-sensitive search lets a pure case change such as
                // "Spec" to "spec" go through.
                var doSensitiveSearch = false;
                if (string.Compare(newRelServerPath, relServerPath, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    doSensitiveSearch = true;
                }

                var isNewScItemFileAlreadyFound = withWorkItemId
                    ? this.FindScItemByName(item.Name, parentFolderPath, this, item.IsFolder, doSensitiveSearch)
                    : this.FindScItemUsingServerPath(newRelServerPath, doSensitiveSearch);
                // The rename is only applied when nothing else already occupies the new name or
                // path; otherwise the call fails with status 19 and the tree is left unchanged.
                if (isNewScItemFileAlreadyFound == null)
                {
                    // The path and name are changed in place on the item held in the tree, so
                    // callers holding references to it see the new values straight away.
                    sourceScItem.RelServerPath = newRelServerPath;
                    var previousName = sourceScItem.Name;
                    sourceScItem.Name = item.Name;
                    extension = Path.GetExtension(newRelServerPath);

                    jobRenameStatus = new torneTo.Web.Common.Entities.JobManagement.RenameJobResult
                    {
                        Id = sourceScItem.id,
                        WithWorkItemId = withWorkItemId,
                        OldRelServerPath = relServerPath,
                        RelServerPath = sourceScItem.RelServerPath,
                        Name = sourceScItem.Name,
                        ParentFolderPath = sourceScItem.ParentFolderPath,
                        IsFolder = sourceScItem.IsFolder,
                        Extension = extension,
                        OldName = previousName,
                        IsOperationSuccess = true
                    };

                    result = new OperationResult(OperationStatusTypes.Success, jobRenameStatus);
                }
                else
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = 19 }, HttpStatusCode.InternalServerError);
                }
            }
            else if (sourceScItem != null && sourceScItem.IsFolder)
            {
                // Rename the folder
                var newFolderName = item.Name;
                var indexOfSlash = relServerPath.LastIndexOf('/');
                // A folder's new path is its old parent path plus the new name; withWorkItemId
                // only affects which kind of collision search is used.
                var newRelServerPath = relServerPath.Remove(indexOfSlash).Insert(indexOfSlash, "/" + newFolderName);

                var doSensitiveSearch = false;
                if (string.Compare(newRelServerPath, relServerPath, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    doSensitiveSearch = true;
                }

                var isNewScItemFileAlreadyFound = withWorkItemId
                    ? this.FindScItemByName(item.Name, parentFolderPath, this, item.IsFolder, doSensitiveSearch)
                    : this.FindScItemUsingServerPath(newRelServerPath, doSensitiveSearch);

                if (isNewScItemFileAlreadyFound == null)
                {
                    sourceScItem.RelServerPath = newRelServerPath;
                    sourceScItem.Name = item.Name;

                    // Descendants store absolute paths, so every one of them is rewritten under
                    // the new folder path; the file entries collected in scItemFileCollection map
                    // each new path to its old path.
                    if (sourceScItem.hasChildren)
                    {
                        if (sourceScItem is ScFolderItem sourceFolder && sourceFolder.Children != null)
                        {
                            foreach (var scItem in sourceFolder.Children)
                            {
                                this.UpdateSubItems(scItem, sourceScItem.RelServerPath, ref scItemFileCollection);
                            }
                        }
                    }

                    jobRenameStatus = new torneTo.Web.Common.Entities.JobManagement.RenameJobResult
                    {
                        Id = sourceScItem.id,
                        WithWorkItemId = withWorkItemId,
                        RelServerPath = sourceScItem.RelServerPath,
                        Name = sourceScItem.Name,
                        ParentFolderPath = sourceScItem.ParentFolderPath,
                        IsFolder = sourceScItem.IsFolder,
                        IsOperationSuccess = true
                    };

                    result = new OperationResult(OperationStatusTypes.Success, jobRenameStatus);
                }
                else
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = 19 }, HttpStatusCode.InternalServerError);
                }
            }

            return result;
        }

        /// <summary>
        /// Method to find ScItem by matching id.
        /// </summary>
        /// <param name="id">Work item id.</param>
        /// <param name="scItemCollection">List of items.</param>
        /// <returns>Returns ScItem only if found in the collection otherwise null.</returns>
        public ScItem FindScItemByWorkItemId(string id, ScItemCollection scItemCollection)
        {
            ScItem scItem = null;
            var refScItemsCollection = scItemCollection;
            // Only the top level is checked directly for a matching id; nested items are reached
            // through the recursive helper.
            scItem = refScItemsCollection.Find(item => item != null && item.id == id);
            if (scItem == null)
            {
                foreach (var item in refScItemsCollection)
                {
                    var found = this.FindSubScItemByWorkItemId(id, item);
                    if (found != null)
                    {
                        scItem = found;
                        break;
                    }
                }
            }

            return scItem;
        }

        /// <summary>
        /// Recursive method to find ScItem by id with ScItem's child Source Control item.
        /// </summary>
        /// <param name="id">Work item id.</param>
        /// <param name="item">Item to match id.</param>
        /// <returns>Returns ScItem only if found in the collection otherwise null.</returns>
        private ScItem FindSubScItemByWorkItemId(string id, ScItem item)
        {
            // A folder given here is only searched through its children. Its own id is only
            // compared when it has no children, because in that case it falls through to the else
            // branch.
            if (item.IsFolder && item.hasChildren)
            {
                if (item is ScFolderItem folderItem && folderItem.Children != null && folderItem.Children.Count > 0)
                {
                    foreach (var scItem in folderItem.Children)
                    {
                        if (scItem.id == id)
                        {
                            return scItem;
                        }

                        // The recursion test checks the outer item's hasChildren rather than the
                        // child's; every child folder is descended into after its own id has been
                        // compared.
                        if (scItem.IsFolder && item.hasChildren)
                        {
                            var foundScItem = this.FindSubScItemByWorkItemId(id, scItem);
                            if (foundScItem != null)
                            {
                                return foundScItem;
                            }

                            continue;
                        }

                        if (scItem.id == id)
                        {
                            return scItem;
                        }
                    }
                }
            }
            else
            {
                if (item.id == id)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Method to find ScItem by matching the name, parent folder path and type of child.
        /// </summary>
        /// <param name="name">Name of the Source Control folder/ artifact/ file.</param>
        /// <param name="parentPath">Relative server path of the parent.</param>
        /// <param name="scItemCollection">List of items.</param>
        /// <param name="isFolder">Flag to indicate Source Control item is a folder or other type.</param>
        /// <param name="isCaseSensitive">Preference to match name in case sensitive search technique.</param>
        /// <returns>Returns ScItem only if found in the collection otherwise null.</returns>
        public ScItem FindScItemByName(string name, string parentPath, ScItemCollection scItemCollection, bool isFolder, bool isCaseSensitive = false)
        {
            ScItem scItem = null;
            var refScItemsCollection = scItemCollection;
            if (isCaseSensitive)
            {
                // The top-level case-sensitive match compares names invariantly but paths with the
                // current culture, while the nested search uses the current culture for both.
                scItem = refScItemsCollection.Find(item => item != null
                    && string.Compare(item.Name, name, StringComparison.InvariantCulture) == 0
                    && string.Compare(item.ParentFolderPath, parentPath, StringComparison.CurrentCulture) == 0
                    && item.IsFolder == isFolder);
            }
            else
            {
                scItem = refScItemsCollection.Find(item => item != null
                    && string.Compare(item.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0
                    && string.Compare(item.ParentFolderPath, parentPath, StringComparison.CurrentCultureIgnoreCase) == 0
                    && item.IsFolder == isFolder);
            }

            if (scItem == null)
            {
                foreach (var item in refScItemsCollection)
                {
                    // The top level has already been tested by the Find above; this loop searches
                    // below each top-level item in list order and returns the first match.
                    var found = this.FindSubScItemName(name, parentPath, item, isFolder, isCaseSensitive);
                    if (found != null)
                    {
                        scItem = found;
                        break;
                    }
                }
            }

            return scItem;
        }

        /// <summary>
        /// Recursive method to find ScItem by Source Control child item name, parent folder path and type of child.
        /// </summary>
        /// <param name="name">Name of the Source Control folder/ artifact/ file.</param>
        /// <param name="parentPath">Relative server path of the parent.</param>
        /// <param name="item">Search item in collection of Source Controls.</param>
        /// <param name="isFolder">Flag to indicate Source Control item is a folder or other type.</param>
        /// <param name="isCaseSensitive">Preference to match name in case sensitive search technique.</param>
        /// <returns>Returns ScItem only if found in the collection otherwise null.</returns>
        private ScItem FindSubScItemName(string name, string parentPath, ScItem item, bool isFolder, bool isCaseSensitive = false)
        {
            if (item.IsFolder && item.hasChildren)
            {
                if (item is ScFolderItem folderItem && folderItem.Children != null && folderItem.Children.Count > 0)
                {
                    foreach (var scItem in folderItem.Children)
                    {
                        // Each child is first tested as a match in its own right, which lets a
                        // folder itself be returned, before the search descends into it.
                        if (isCaseSensitive)
                        {
                            if (string.Compare(scItem.Name, name, StringComparison.CurrentCulture) == 0
                                && string.Compare(scItem.ParentFolderPath, parentPath, StringComparison.CurrentCulture) == 0
                                && scItem.IsFolder == isFolder)
                            {
                                return scItem;
                            }
                        }
                        else
                        {
                            if (string.Compare(scItem.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0
                                && string.Compare(scItem.ParentFolderPath, parentPath, StringComparison.CurrentCultureIgnoreCase) == 0
                                && scItem.IsFolder == isFolder)
                            {
                                return scItem;
                            }
                        }

                        // As in the id search, this checks the outer item's hasChildren, so child
                        // folders are always recursed into; the matching checks after this block
                        // only run for files.
                        if (scItem.IsFolder && item.hasChildren)
                        {
                            var foundScItem = this.FindSubScItemName(name, parentPath, scItem, isFolder, isCaseSensitive);
                            if (foundScItem != null)
                            {
                                return foundScItem;
                            }

                            continue;
                        }

                        if (isCaseSensitive)
                        {
                            if (string.Compare(scItem.Name, name, StringComparison.CurrentCulture) != 0
                                || string.Compare(scItem.ParentFolderPath, parentPath, StringComparison.CurrentCulture) != 0
                                || scItem.IsFolder != isFolder)
                            {
                                continue;
                            }

                            return scItem;
                        }

                        if (string.Compare(scItem.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0
                                    && string.Compare(scItem.ParentFolderPath, parentPath, StringComparison.CurrentCultureIgnoreCase) == 0
                                    && scItem.IsFolder == isFolder)
                        {
                            return scItem;
                        }
                    }
                }
            }
            else
            {
                if (isCaseSensitive)
                {
                    if (string.Compare(item.Name, name, StringComparison.CurrentCulture) == 0
                                && string.Compare(item.ParentFolderPath, parentPath, StringComparison.CurrentCulture) == 0
                                && item.IsFolder == isFolder)
                    {
                        return item;
                    }
                }
                else
                {
                    if (string.Compare(item.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0
                                && string.Compare(item.ParentFolderPath, parentPath, StringComparison.CurrentCultureIgnoreCase) == 0
                                && item.IsFolder == isFolder)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///  Updating parent folder path and rel server path only. Recursively updates on collisions of same child with new parent path.
        /// </summary>
        /// <param name="scItem">ScItem to update.</param>
        /// <param name="parentPath">Parent item path from item.</param>
        /// <param name="scItemFileCollection">File items need to be transported from one location to another for file renaming.</param>
        private void UpdateSubItems(ScItem scItem, string parentPath, ref Dictionary<string, string> scItemFileCollection)
        {
            if (scItem is ScFileItem scFileItemObj)
            {
                // Base for recursion
                var scFileItemOldServerPath = scFileItemObj.RelServerPath;
                // The substring keeps the leading "/", so only the last path segment is carried
                // over. The item's ParentFolderPath is set to the new parent path.
                var baseNameWithoutBackSlash = scFileItemObj.RelServerPath.Substring(scFileItemObj.RelServerPath.LastIndexOf('/'));
                var newRelServerPath = string.Format("{0}{1}", parentPath, baseNameWithoutBackSlash);
                scFileItemObj.RelServerPath = newRelServerPath;
                scFileItemObj.ParentFolderPath = parentPath;
                // Dictionary.Add throws on a duplicate key, so a new path that is already
                // recorded, for example from an earlier call that shared the same dictionary,
                // aborts the update part way through.
                scItemFileCollection.Add(newRelServerPath, scFileItemOldServerPath);
            }
            else if (scItem is ScFolderItem scFolderItemObj)
            {
                // Folders themselves are not added to scItemFileCollection; only file entries get
                // a mapping from new path to old path.
                var baseNameWithoutBackSlash = scFolderItemObj.RelServerPath.Substring(scFolderItemObj.RelServerPath.LastIndexOf('/'));
                var newRelServerPath = string.Format("{0}{1}", parentPath, baseNameWithoutBackSlash);
                scFolderItemObj.RelServerPath = newRelServerPath;
                scFolderItemObj.ParentFolderPath = parentPath;

                if (scFolderItemObj.hasChildren && scFolderItemObj.Children != null)
                {
                    foreach (var childItem in scFolderItemObj.Children)
                    {
                        this.UpdateSubItems(childItem, scFolderItemObj.RelServerPath, ref scItemFileCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Method to delete (soft delete) an ScItem (folder/artifact/file) from a target list.
        /// </summary>
        /// <param name="item">ScItem object to delete.</param>
        /// <param name="relServerPath">Relative server path of artifact/ file/ folder.</param>
        /// <returns>Returns true only if delete operation is complete.</returns>
        public bool DeleteScItem(ScItem item, string relServerPath)
        {
            var result = false;

            var foundScItem = this.FindScItemUsingServerPath(relServerPath);
            if (foundScItem != null)
            {
                // The item is removed using its stored RelServerPath rather than the caller's
                // path, because the lookup is case-insensitive and the removal is case-sensitive.
                result = this.RemoveScItemUsingServerPath(foundScItem.RelServerPath);
            }

            return result;
        }

        /// <summary>
        /// Method to update a parent when it is added to another source control. (hasChildren)
        /// </summary>
        /// <param name="item">Item to update.</param>
        /// <param name="relServerPath">Relative server path of source control.</param>
        /// <returns>Returns true only if update operation is complete otherwise false.</returns>
        public bool UpdateScItem(ScItem item, string relServerPath)
        {
            var result = false;

            // Only checks that the path resolves; the item passed in is not applied to the tree.
            var foundScItem = this.FindScItemUsingServerPath(relServerPath);
            if (foundScItem != null)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Method to move ScItem object from one path to the rest path.
        /// </summary>
        /// <param name="item">ScItem to be moved.</param>
        /// <param name="relServerPath">Relative server path of source item.</param>
        /// <param name="parentFolderPath">Relative server path of target parent's folder.</param>
        /// <param name="withWorkItemId">Move option using with relative path (artifacts).</param>
        /// <param name="scItemFileCollection">File collection to handle file renaming operation.</param>
        /// <returns>Returns true only, if ScItem move operation is complete successfully without failure.</returns>
        public OperationResult MoveScItem(ScItem item, string relServerPath, string parentFolderPath, bool withWorkItemId, ref Dictionary<string, string> scItemFileCollection)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            ScItem sourceScItem = null;
            var sourceScItemName = string.Empty;
            var parentFolderScItemPath = string.Empty;

            if (withWorkItemId)
            {
                var lastIndexOfForwardSlash = relServerPath.LastIndexOf('/');
                var pathItems = relServerPath.Substring(lastIndexOfForwardSlash);
                parentFolderScItemPath = relServerPath.Substring(0, lastIndexOfForwardSlash);
                if (string.IsNullOrEmpty(parentFolderScItemPath))
                {
                    parentFolderScItemPath = "/";
                }

                var pathItemsArray = pathItems.Split(new char[] { '_' }, 2);
                if (pathItemsArray.Count() > 1)
                {
                    sourceScItemName = Path.GetFileNameWithoutExtension(pathItemsArray[1]);
                    sourceScItem = this.FindScItemByName(sourceScItemName, parentFolderScItemPath, this, item.IsFolder);
                }

                if (pathItemsArray.Count() == 1)
                {
                    sourceScItemName = Path.GetFileNameWithoutExtension(pathItemsArray[0]);
                    sourceScItem = this.FindScItemByName(sourceScItemName, parentFolderScItemPath, this, item.IsFolder);
                }
            }
            else
            {
                sourceScItem = this.FindScItemUsingServerPath(relServerPath);
            }

            if (sourceScItem != null)
            {
                // A target path that does not resolve to an existing item is only valid when it is
                // "/", which selects the root branch below. Any other unresolved target returns
                // the Failed result with nothing changed.
                var targetScItem = this.FindScItemUsingServerPath(parentFolderPath);
                if (targetScItem != null)
                {
                    if (!(targetScItem is ScFolderItem))
                    {
                        return result;
                    }

                    // Same items exist in target and need to reject the move operation.
                    if (this.IsExistSourceItemName(sourceScItem, targetScItem))
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = 143 }, HttpStatusCode.InternalServerError);
                    }

                    ScFolderItem sourceItemParentFolder = null;
                    sourceItemParentFolder = this.FindScItemUsingServerPath(sourceScItem.ParentFolderPath) as ScFolderItem;
                    if (sourceItemParentFolder != null)
                    {
                        // Children is dereferenced without a null check; a parent found by path is
                        // expected to hold the source among its children, and the result of Remove
                        // decides whether the move goes ahead.
                        var childRemoveStatus = sourceItemParentFolder.Children.Remove(sourceScItem);
                        result = this.MoveSourceToTargetScItem(withWorkItemId, childRemoveStatus, targetScItem, sourceScItem, false, ref scItemFileCollection);
                    }
                    else if (sourceScItem.ParentFolderPath == "/")
                    {
                        ScItemCollection refScItems = this;
                        if (refScItems.Count > 0)
                        {
                            var isChildRemoved = refScItems.Remove(sourceScItem);
                            result = this.MoveSourceToTargetScItem(withWorkItemId, isChildRemoved, targetScItem, sourceScItem, false, ref scItemFileCollection);
                        }
                    }
                }
                else if (parentFolderPath == "/")
                {
                    // Same items exist in target before the move operation.
                    if (this.IsExistSourceItemName(sourceScItem, null, true))
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = 143 }, HttpStatusCode.InternalServerError);
                    }

                    ScFolderItem sourceItemParentFolder = null;
                    sourceItemParentFolder = this.FindScItemUsingServerPath(sourceScItem.ParentFolderPath) as ScFolderItem;
                    if (sourceItemParentFolder != null)
                    {
                        var childRemoveStatus = sourceItemParentFolder.Children.Remove(sourceScItem);
                        result = this.MoveSourceToTargetScItem(withWorkItemId, childRemoveStatus, null, sourceScItem, true, ref scItemFileCollection);
                    }
                    else if (sourceScItem.ParentFolderPath == "/")
                    {
                        ScItemCollection refScItems = this;
                        if (refScItems.Count > 0)
                        {
                            var isChildRemoved = refScItems.Remove(sourceScItem);
                            result = this.MoveSourceToTargetScItem(withWorkItemId, isChildRemoved, null, sourceScItem, true, ref scItemFileCollection);
                        }
                    }
                }
            }
            else
            {
                // Status 144 is raised when the source item itself cannot be found; the
                // duplicate-target case uses 143.
                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = 144 }, HttpStatusCode.InternalServerError);
            }

            return result;
        }

        /// <summary>
        /// Method to move source to target for ScItem(s) (for folder/artifacts/file(s)).
        /// </summary>
        /// <param name="withWorkItemId">Move option using with relative path (artifacts).</param>
        /// <param name="isChildRemoved">Flag to indicate that source child is removed from it's parent folder.</param>
        /// <param name="targetScItem"> Target ScItem where the move happens.</param>
        /// <param name="sourceScItem"> Source ScItem which will be moved.</param>
        /// <param name="isRoot">Indicates moving items from root.</param>
        /// <param name="scItemFileCollection">File collection to handle file renaming operation.</param>
        /// <returns>Returns true only if move operation is complete.</returns>
        private OperationResult MoveSourceToTargetScItem(bool withWorkItemId, bool isChildRemoved, ScItem targetScItem, ScItem sourceScItem, bool isRoot, ref Dictionary<string, string> scItemFileCollection)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                var sourceWorkItemName = sourceScItem.Name;
                if (!sourceScItem.IsFolder)
                {
                    var extension = Path.GetExtension(sourceScItem.RelServerPath);
                    sourceWorkItemName = sourceScItem.Name + extension;
                }

                // If the source was not actually removed from its old parent, nothing is attached
                // and the Failed result is returned, so the item is never linked in two places.
                if (isChildRemoved)
                {
                    // MoveScItem passes a folder target, or none with isRoot set.
                    if (targetScItem is ScFolderItem targetFolderItem)
                    {
                        var targetFolderPath = targetFolderItem.RelServerPath;
                        var sourceItemNewRelPath = string.Empty;
                        if (withWorkItemId && !sourceScItem.IsFolder)
                        {
                            // Work-item files get the "<id>_<name><ext>" form under the target,
                            // e.g. id 12, name "a", ".txt" under "/f" gives "/f/12_a.txt"; folders
                            // never get an id prefix.
                            sourceItemNewRelPath = targetFolderPath + "/" + sourceScItem.id + "_" + sourceWorkItemName;
                        }
                        else
                        {
                            sourceItemNewRelPath = targetFolderPath + "/" + sourceWorkItemName;
                        }

                        sourceScItem.ParentFolderPath = targetFolderPath;
                        sourceScItem.RelServerPath = sourceItemNewRelPath;
                        if (targetFolderItem.Children == null)
                        {
                            targetFolderItem.Children = new ScItemCollection();
                        }

                        targetFolderItem.Children.Add(sourceScItem);
                        // hasChildren is set explicitly because the lookups and the flattening
                        // rely on it, not on the Children count.
                        targetFolderItem.hasChildren = true;
                    }
                    else if (isRoot)
                    {
                        ScItemCollection refScItems = this;
                        var targetFolderPath = "/";
                        var sourceItemNewRelPath = string.Empty;
                        if (withWorkItemId && !sourceScItem.IsFolder)
                        {
                            // At the root the prefix "/" already supplies the separator, giving
                            // "/12_a.txt" rather than "//12_a.txt".
                            sourceItemNewRelPath = targetFolderPath + sourceScItem.id + "_" + sourceWorkItemName;
                        }
                        else
                        {
                            sourceItemNewRelPath = targetFolderPath + sourceWorkItemName;
                        }

                        sourceScItem.ParentFolderPath = targetFolderPath;
                        sourceScItem.RelServerPath = sourceItemNewRelPath;
                        refScItems.Add(sourceScItem);
                    }

                    // Descendant paths are rewritten only after the folder's own RelServerPath has
                    // been updated, because UpdateSubItems builds the child paths from it.
                    if (sourceScItem.IsFolder && sourceScItem.hasChildren)
                    {
                        if (sourceScItem is ScFolderItem sourceFolder && sourceFolder.Children != null)
                        {
                            foreach (var scItem in sourceFolder.Children)
                            {
                                this.UpdateSubItems(scItem, sourceScItem.RelServerPath, ref scItemFileCollection);
                            }
                        }
                    }

                    torneTo.Web.Common.Entities.JobManagement.MoveJobResult jobMoveStatus = new torneTo.Web.Common.Entities.JobManagement.MoveJobResult
                    {
                        Id = sourceScItem.id,
                        WithWorkItemId = withWorkItemId,
                        RelServerPath = sourceScItem.RelServerPath,
                        Name = sourceScItem.Name,
                        ParentFolderPath = sourceScItem.ParentFolderPath,
                        IsFolder = sourceScItem.IsFolder,
                        IsOperationSuccess = true
                    };

                    result = new OperationResult(OperationStatusTypes.Success, jobMoveStatus);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Method to copy ScItem form target list (target path) to back end redis server's list.
        /// </summary>
        /// <param name="item">Item holding the new name and paths of the copy.</param>
        /// <param name="relServerPath">Relative server path of the item.</param>
        /// <param name="parentFolderPath">Relative parent path for copy operation.</param>
        /// <param name="withWorkItemId">Copy with artifact option.</param>
        /// <param name="scItemFileCollection">File list for copy operation.</param>
        /// <returns>Returns operation success by Operation Result.</returns>
        public OperationResult CopyScIteminRedis(ScItem item, string relServerPath, string parentFolderPath, bool withWorkItemId, ref Dictionary<string, string> scItemFileCollection)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                ScItem sourceScItem = null;
                var sourceScItemName = string.Empty;
                if (withWorkItemId)
                {
                    var lastIndexOfForwardSlash = relServerPath.LastIndexOf('/');
                    var pathItems = relServerPath.Substring(lastIndexOfForwardSlash);
                    var parentFolderScItemPath = relServerPath.Substring(0, lastIndexOfForwardSlash);
                    if (string.IsNullOrEmpty(parentFolderScItemPath))
                    {
                        parentFolderScItemPath = "/";
                    }

                    var pathItemsArray = pathItems.Split(new[] { '_' }, 2);
                    if (pathItemsArray.Count() > 1)
                    {
                        sourceScItemName = Path.GetFileNameWithoutExtension(pathItemsArray[1]);
                        sourceScItem = this.FindScItemByName(sourceScItemName, parentFolderScItemPath, this, item.IsFolder);
                    }

                    if (pathItemsArray.Count() == 1)
                    {
                        sourceScItemName = Path.GetFileNameWithoutExtension(pathItemsArray[0]);
                        sourceScItem = this.FindScItemByName(sourceScItemName, parentFolderScItemPath, this, item.IsFolder);
                    }
                }
                else
                {
                    sourceScItem = this.FindScItemUsingServerPath(relServerPath);
                }

                if (sourceScItem != null)
                {
                    ScItem creatingScItem = null;
                    if (sourceScItem is ScFolderItem sourceFolder)
                    {
                        // DeepClone copies the whole subtree; the clone's own path, parent and
                        // name are replaced, and the descendants' paths are rewritten under it.
                        ScFolderItem clone = CommonUtility.DeepClone<ScItem>(sourceScItem) as ScFolderItem;
                        if (clone != null)
                        {
                            clone.RelServerPath = item.RelServerPath;
                            clone.ParentFolderPath = item.ParentFolderPath;
                            clone.Name = item.Name;
                            if (clone.hasChildren && clone.Children != null)
                            {
                                // The copies' paths stay out of scItemFileCollection, whose
                                // entries move check-outs from the old paths to the new ones.
                                var clonedFileCollection = new Dictionary<string, string>();
                                foreach (var childItem in clone.Children)
                                {
                                    this.UpdateSubItems(childItem, clone.RelServerPath, ref clonedFileCollection);
                                }
                            }
                        }

                        creatingScItem = clone;
                    }
                    else if (sourceScItem is ScFileItem sourceFile)
                    {
                        // Clone file properties and creating a copy of the file with a new file ID
                        ScFileItem clone;
                        if (withWorkItemId)
                        {
                            clone = CommonUtility.DeepClone<ScItem>(sourceScItem) as ScFileItem;
                            if (item != null && clone != null)
                            {
                                // The file copy takes its new FileId from item.id only when that
                                // id parses as a long; otherwise the cloned FileId is left
                                // unchanged.
                                if (long.TryParse(item.id, out long value))
                                {
                                    clone.FileId = value;
                                }

                                clone.RelServerPath = item.RelServerPath;
                                clone.ParentFolderPath = item.ParentFolderPath;
                                clone.Name = item.Name;
                            }
                        }
                        else
                        {
                            clone = CommonUtility.DeepClone<ScItem>(sourceScItem) as ScFileItem;
                            clone.RelServerPath = item.RelServerPath;
                            clone.ParentFolderPath = item.ParentFolderPath;
                            clone.Name = item.Name;
                        }

                        creatingScItem = clone;
                    }

                    // A target that cannot be found and is not "/" makes the copy a no-op, yet the
                    // result is still reported as Success.
                    ScItem targetScItem = this.FindScItemUsingServerPath(parentFolderPath);
                    if (targetScItem != null)
                    {
                        if (targetScItem is ScFolderItem targetFolder)
                        {
                            if (targetFolder.Children == null)
                            {
                                targetFolder.Children = new ScItemCollection();
                            }

                            targetFolder.Children.Add(creatingScItem);
                        }
                    }
                    else if (parentFolderPath == "/")
                    {
                        this.Add(creatingScItem);
                    }
                }

                // Success is also returned when the source is not found, so callers cannot tell
                // from the result whether a copy was made.
                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Method to check if any childs folder/artifact/file has exactly same name.
        /// </summary>
        /// <param name="sourceScItem"> ScItem which is needed to be moved.</param>
        /// <param name="targetScItem"> Target ScItem where move happens.</param>
        /// <param name="isRoot"> Flag to indicate that the targetScItem is root element.</param>
        /// <returns>Returns true only if exactly same item name found otherwise false by default.</returns>
        private bool IsExistSourceItemName(ScItem sourceScItem, ScItem targetScItem, bool isRoot = false)
        {
            ScItemCollection refScItems = this;
            var result = false;

            try
            {
                // With a null target and isRoot false, neither branch runs and the method reports
                // no clash.
                if (sourceScItem != null && targetScItem != null)
                {
                    if (targetScItem is ScFolderItem targetFolder)
                    {
                        if (targetFolder.hasChildren && targetFolder.Children != null && targetFolder.Children.Count > 0)
                        {
                            foreach (var scItem in targetFolder.Children)
                            {
                                // Two items clash only when they are the same kind and their names
                                // are equal ignoring case; a file and a folder with the same name
                                // may coexist.
                                if (sourceScItem.IsFolder && scItem is ScFolderItem)
                                {
                                    if (string.Compare(sourceScItem.Name, scItem.Name, StringComparison.CurrentCultureIgnoreCase) != 0)
                                    {
                                        continue;
                                    }

                                    result = true;
                                    break;
                                }
                                else if (!sourceScItem.IsFolder && scItem is ScFileItem)
                                {
                                    // Files are compared by Name only, so two files whose names
                                    // differ only by extension count as a clash.
                                    if (string.Compare(sourceScItem.Name, scItem.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (isRoot && sourceScItem != null)
                {
                    foreach (var scItem in refScItems)
                    {
                        if (sourceScItem.IsFolder && scItem is ScFolderItem)
                        {
                            if (string.Compare(sourceScItem.Name, scItem.Name, StringComparison.CurrentCultureIgnoreCase) != 0)
                            {
                                continue;
                            }

                            result = true;
                            break;
                        }
                        else if (!sourceScItem.IsFolder && scItem is ScFileItem)
                        {
                            if (string.Compare(sourceScItem.Name, scItem.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception expc)
            {
                // Exceptions are logged and swallowed, so a failure here reads as "no clash" and
                // allows the move to go ahead.
                DebugLogger.LogDebug(expc);
            }

            return result;
        }

        /// <summary>
        /// Method to find ScItem by relative server path.
        /// </summary>
        /// <param name="relServerPath">Relative server path.</param>
        /// <param name="isCaseSensitive">Preference to match name in case sensitive search technique.</param>
        /// <returns>ScItem returns only if found otherwise null returns.</returns>
        public ScItem FindScItemUsingServerPath(string relServerPath, bool isCaseSensitive = false)
        {
            ScItem foundScItem = null;

            ScItemCollection refScItems = this;
            // A request for "/" only matches an item whose own RelServerPath is "/" in the
            // top-level list; it does not return the collection itself.
            if (relServerPath == "/")
            {
                if (isCaseSensitive)
                {
                    foundScItem = refScItems.Find(item => item != null && string.Compare(item.RelServerPath, relServerPath, StringComparison.CurrentCulture) == 0);
                }
                else
                {
                    foundScItem = refScItems.Find(item => item != null && string.Compare(item.RelServerPath, relServerPath, StringComparison.CurrentCultureIgnoreCase) == 0);
                }
            }
            else
            {
                var path = "/";
                // The path is rebuilt one segment at a time from "/", and each prefix is looked up
                // only in the current level's list, so "/A/B/c.txt" tries "/A" at the root, then
                // "/A/B" inside A's children, then "/A/B/c.txt" inside B's children. An item is
                // only reachable if every ancestor's RelServerPath matches the prefix exactly.
                var relativePaths = relServerPath.Split('/');

                // Index 0 is skipped because a leading "/" makes the first split element empty; a
                // path without a leading slash still starts its prefix with "/", so "A/b" is
                // searched as "/b".
                for (var i = 1; i < relativePaths.Count(); i++)
                {
                    path += relativePaths[i];
                    if (isCaseSensitive)
                    {
                        foundScItem = refScItems.Find(item => item != null && string.Compare(item.RelServerPath, path, StringComparison.CurrentCulture) == 0);
                    }
                    else
                    {
                        foundScItem = refScItems.Find(item => item != null && string.Compare(item.RelServerPath, path, StringComparison.CurrentCultureIgnoreCase) == 0);
                    }

                    // When a prefix has no match the loop keeps going at the same level with the
                    // next segment appended, so foundScItem can end as null or as the last partial
                    // match rather than the requested item.
                    if (foundScItem != null)
                    {
                        if (isCaseSensitive)
                        {
                            if (string.Compare(foundScItem.RelServerPath, relServerPath, StringComparison.CurrentCulture) == 0)
                            {
                                return foundScItem;
                            }
                        }
                        else
                        {
                            if (string.Compare(foundScItem.RelServerPath, relServerPath, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                return foundScItem;
                            }
                        }

                        // A matched file that is not the full path leaves refScItems unchanged, so
                        // the remaining segments are searched among that file's siblings.
                        if (foundScItem.IsFolder)
                        {
                            if (!(foundScItem is ScFolderItem folderItem) || folderItem.Children == null)
                            {
                                break;
                            }

                            refScItems = folderItem.Children;
                        }

                        // The separator is only appended after a match, so a missed segment is
                        // concatenated directly onto the next one with no slash between them.
                        path += "/";
                    }
                }
            }

            // Reaching here means no exact match was returned early, except for "/", whose
            // lookup above is already exact; any other path yields null.
            return relServerPath == "/" ? foundScItem : null;
        }

        /// <summary>
        /// Method to remove ScItem by relative server path.
        /// </summary>
        /// <param name="relServerPath">Relative server path of the item.</param>
        /// <returns>Returns true only if item found and removed from collection.</returns>
        private bool RemoveScItemUsingServerPath(string relServerPath)
        {
            var status = false;
            ScItem foundScItem = null;

            ScItemCollection refScItems = this;
            if (relServerPath == "/")
            {
                // Remove on a null result returns false without throwing, but status is still set
                // to true here.
                foundScItem = refScItems.Find(item => item != null && string.Compare(item.RelServerPath, relServerPath, StringComparison.CurrentCulture) == 0);
                refScItems.Remove(foundScItem);
                status = true;
            }
            else
            {
                var path = "/";
                var relativePaths = relServerPath.Split('/');

                // Same prefix walk as FindScItemUsingServerPath, but always case-sensitive, so an
                // item found by a case-insensitive search in DeleteScItem is removed by its stored
                // RelServerPath.
                for (var i = 1; i < relativePaths.Count(); i++)
                {
                    path += relativePaths[i];
                    foundScItem = refScItems.Find(item => item != null && string.Compare(item.RelServerPath, path, StringComparison.CurrentCulture) == 0);

                    if (foundScItem != null)
                    {
                        if (string.Compare(foundScItem.RelServerPath, relServerPath, StringComparison.CurrentCulture) == 0)
                        {
                            // After a removal the loop keeps running; if the removed item was a
                            // folder, the walk then descends into its children, which are now
                            // detached from the tree.
                            refScItems.Remove(foundScItem);
                            status = true;
                        }

                        if (foundScItem.IsFolder)
                        {
                            if (!(foundScItem is ScFolderItem folderItem) || folderItem.Children == null)
                            {
                                break;
                            }

                            refScItems = folderItem.Children;
                        }

                        path += "/";
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Method to convert all child items by recursion.
        /// </summary>
        /// <param name="childItem">Child item to convert all sub items.</param>
        /// <param name="flatListToAppend">New flat list for converted child items.</param>
        private void ConvertChildCollection(ScItem childItem, ScItemCollection flatListToAppend)
        {
            if (childItem != null)
            {
                if (childItem.IsFolder)
                {
                    if (childItem.hasChildren)
                    {
                        // The cast assumes that a folder flagged hasChildren is an ScFolderItem
                        // with a non-null Children list; otherwise this throws.
                        foreach (var scItem in (childItem as ScFolderItem).Children)
                        {
                            if (scItem.IsFolder)
                            {
                                if (scItem.hasChildren)
                                {
                                    this.ConvertChildCollection(scItem, flatListToAppend);
                                }
                            }
                            else
                            {
                                flatListToAppend.Add(scItem);
                            }
                        }
                    }
                }
                else
                {
                    flatListToAppend.Add(childItem);
                }
            }
        }
    }

    /// <summary>
    /// Collection for all current design objects.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "ScItemInfosCollection", Namespace = "")]
    public class ScItemInfosCollection : List<ScItemInfos>
    {
    }

    /// <summary>
    /// Class of CheckIn status for an artifact.
    /// </summary>
    [DataContract(Name = "ScItemStatus", Namespace = "")]
    [Serializable]
    [MessagePackObject(keyAsPropertyName: true)]

    public class ScItemStatus
    {
        /// <summary>
        /// Gets or sets a value indicating whether flag to indicate if the object is locked in redis.
        /// </summary>
        [DataMember(Name = "ischeckedout")]
        public bool IsCheckedOut { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether flag to indicate if the object is locked in Source Control.
        /// </summary>
        [DataMember(Name = "ischeckedoutbyother")]
        public bool IsCheckedByOther { get; set; }

        /// <summary>
        /// Gets or sets username of the personal who locked the object for edit in Source Control.
        /// </summary>
        [DataMember(Name = "checkedoutby")]
        public string CheckedoutBy { get; set; }

        /// <summary>
        /// Gets or sets changeset id of the latest changeset in Source Control for the selected artifact.
        /// </summary>
        [DataMember(Name = "LatestChangeSetID")]
        public int LatestChangeSetID { get; set; }
    }

    /// <summary>
    /// ScItemInfos class containing properties of Work Item info of the font-end.
    /// </summary>
    [DataContract(Name = "ScItemInfos", Namespace = "")]
    [Serializable]
    [MessagePackObject(keyAsPropertyName: true)]

    public class ScItemInfos
    {
        /// <summary>
        /// Gets or sets a value for work item id of Source Control.
        /// </summary>
        [DataMember(Name = "WorkItemId")]
        public string WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets a value for file type object in Source Control.
        /// </summary>
        [DataMember(Name = "FileType")]
        public string FileType { get; set; }

        /// <summary>
        /// Gets or sets a value for full path of the object in Source Control.
        /// </summary>
        [DataMember(Name = "RelServerPath")]
        public string RelServerPath { get; set; }
    }

    /// <summary>
    /// Class of diagnostics all services status.
    /// Server and Client Services, Redis, MongoDB, Source Control.
    /// </summary>
    [DataContract(Name = "DiagnosticsInfo ", Namespace = "")]
    [Serializable]
    public class DiagnosticsInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether service running or not.
        /// </summary>
        [DataMember(Name = "isServiceRunning")]
        public bool IsServiceRunning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Redis running or not.
        /// </summary>
        [DataMember(Name = "isRedisRunning")]
        public bool IsRedisRunning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether MongoDB running or not.
        /// </summary>
        [DataMember(Name = "isMongoDbServiceRunning")]
        public bool IsMongoDbServiceRunning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Source Control is available to establish connectivity or not.
        /// </summary>
        [DataMember(Name = "isTfsServerAccessible")]
        public bool IsTfsServerAccessible { get; set; }

        /// <summary>
        /// Gets or sets information about logging class.
        /// </summary>
        [DataMember(Name = "loggerStatus")]
        public Log4NetStatus LoggerStatus { get; set; }

        /// <summary>
        /// Gets or sets diagnostic information about current connection to an Source Control.
        /// </summary>
        [DataMember(Name = "projectConnectionInfo")]
        public ProjectConnectionInfo ProjectConnectionInfo { get; set; }
    }

    /// <summary>
    /// Model for current user access permission.
    /// </summary>
    [DataContract(Name = "IdentityAssociatedGroup", Namespace = "")]
    [Serializable]
    public class IdentityAssociatedGroup
    {
        /// <summary>
        /// Gets or sets a value for current Source Control user group id.
        /// </summary>
        [DataMember(Name = "GroupId")]
        public string GroupId { get; set; }

        /// <summary>
        /// Gets or sets a value for current Source Control user group name.
        /// </summary>
        [DataMember(Name = "GroupName")]
        public string GroupName { get; set; }
    }
}

/*
 * Wraps a Team Foundation Server version control workspace behind ISCWorkspace and adds a separate
 * file-locking layer that records who holds each file. Gets first run a preview pass and then an
 * overwrite pass, and afterwards resolve leftover conflicts by accepting the server version.
 * Check-ins do the opposite: they resolve conflicts in favour of local edits before submitting.
 * PendEdit takes a lock through the shared locking manager after pending the edit, and the
 * check-in, undo and delete paths release those locks once the server reports work done. Many
 * public members catch and log exceptions and return a sentinel (-1, false, null, an empty array
 * or a Failed result) instead of throwing.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Integration.TFS.TFS2017.Implementation
{
  /// <summary>
  /// Holds one TFS workspace, the identity it acts as and the logged-in user. When the two
  /// identities differ, the workspace counts as impersonated and supplies a default comment on
  /// check-ins and labels.
  /// </summary>
  internal class SCWorkspace : ISCWorkspace
  {
    /// <summary>
    /// Compared against the start of an exception message in CheckIn. A match triggers one more
    /// conflict-resolution pass and a second check-in attempt.
    /// </summary>
    private const string ERR_CODE_CONFLICT = "TF10141";
    /// <summary>
    /// Format string for the default comment that CheckIn and AddLabel use when impersonating and
    /// the caller gave none. For logged-in user "user1" it becomes "(Checked-in on behalf of
    /// user1)".
    /// </summary>
    private const string CHECK_IN_IMPERSONATED_COMMENT = "(Checked-in on behalf of {0})";
    private Microsoft.TeamFoundation.VersionControl.Client.Workspace mWorkspace;
    private Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity mIdentity;
    /// <summary>
    /// Created once in the constructor and handed to every SCExtendedItem this class builds, so
    /// lock checks, locks and releases all go through the same manager.
    /// </summary>
    private Utility.TfsFileCommonLockingManager mFileLockingManager;
    private string mSourceSafeName = string.Empty;
    /// <summary>
    /// Local root of the workspace. Get(itemPath, isFile) refuses a folder get when the path equals
    /// it.
    /// </summary>
    private string mWorkingFolder = string.Empty;
    private string mTeamName;
    private WIProject mWiProject;
    private ICredentials mCredentials;
    /// <summary>
    /// True when the identity the workspace acts as has a different TeamFoundationId from the
    /// logged-in user's.
    /// </summary>
    private bool mScImpersonated;
    private LoggedInUserInfo mLoggedInUserInfo;

    internal Microsoft.TeamFoundation.VersionControl.Client.Workspace WorkspaceInternal
    {
      get { return mWorkspace; }
    }

    internal SCWorkspace(Microsoft.TeamFoundation.VersionControl.Client.Workspace workSpace,
                          string sourceSafeName, string workingFolder,
                          Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity identity,
                          LoggedInUserInfo loggedInUser, string sourceControlName,
                          ITFSProjectInfo projectInfo, string teamName, WIProject wiProject,
                          ICredentials credentials, string collectionName, string collectionId)
    {
      mWorkspace = workSpace;
      mSourceSafeName = sourceSafeName;
      mWorkingFolder = workingFolder;
      mIdentity = identity;
      // The locking manager receives the logged-in user together with the project URI and name,
      // team and collection, not the workspace identity.
      mFileLockingManager = new Utility.TfsFileCommonLockingManager(loggedInUser.LoggedInUser, projectInfo.Uri, teamName, projectInfo.Name, collectionName, collectionId);
      mTeamName = teamName;
      mWiProject = wiProject;
      mCredentials = credentials;
      mLoggedInUserInfo = loggedInUser;
      // Impersonation is decided by comparing IDs, not names. Equal IDs mean the user works under
      // their own identity.
      mScImpersonated = loggedInUser.TeamFoundationId != identity.TeamFoundationId;
    }


    #region "ISCWorkspace Members"

    /// <summary>
    /// Always throws, so a path-less get never reaches the workspace root. Callers must use
    /// Get(itemPath, isFile).
    /// </summary>
    public OperationResult Get(string itemPath = "", string changeSetVersion = "")
    {
      throw new InvalidOperationException("Operation not allowed on root, please use overload Get(itemPath,isFile) to specify the sub directory.");
    }

    /// <summary>
    /// Returns downloaded content from the changeset of itemPath's history whose ID matches
    /// changeSetVersion. The full recursive history is walked in the order the query yields it. If
    /// no changeset matches, the result stays Failed and no exception is raised.
    /// </summary>
    public OperationResult Get(string itemPath, bool isFile, string changeSetVersion)
    {
      OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
      try
      {
        int csVersion;
        int.TryParse(changeSetVersion, out csVersion);

        var vcs = mWorkspace.VersionControlServer;
        var list = vcs.QueryHistory(itemPath, Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full).Cast<Microsoft.TeamFoundation.VersionControl.Client.Changeset>().ToList();
        foreach (Microsoft.TeamFoundation.VersionControl.Client.Changeset cs in list)
        {
          // Compares the ID's decimal text with the given string, so "42" matches changeset 42 but
          // "042" or " 42" matches nothing.
          if (string.Compare(cs.ChangesetId.ToString(), changeSetVersion,
            StringComparison.CurrentCulture) == 0)
          {
            // The changeset is read again through GetChangeset to obtain its Changes with their
            // items.
            var c1 = vcs.GetChangeset(cs.ChangesetId);
            foreach (Microsoft.TeamFoundation.VersionControl.Client.Change chng in c1.Changes)
            {
              var itm = chng.Item;
              if (itm != null)
              {
                // Each downloaded item replaces operationResult, so only the content of the last
                // change with a non-null item is returned.
                var fileContent = itm.DownloadFile();
                operationResult = new OperationResult(OperationStatusTypes.Success, fileContent);
              }
            }
            // Stops at the first matching changeset. Changeset IDs are unique, so no later entry
            // could match.
            break;
          }
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
        operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
      }
      return operationResult;
    }

    /// <summary>
    /// Brings a file or folder to the latest server version. A preview get counts the needed
    /// operations; zero means the workspace is current and nothing is written. Otherwise an
    /// overwrite get replaces local files, and conflicts under itemPath are then resolved. The
    /// returned result reflects only the overwrite get's failures, not the conflict resolution.
    /// </summary>
    public OperationResult Get(string itemPath, bool isFile)
    {
      Microsoft.TeamFoundation.VersionControl.Client.GetStatus getStatus = null;
      // A folder get on the working folder itself is rejected, compared case-insensitively. A file
      // get on the same path passes.
      if (!isFile &&
        string.Compare(itemPath, mWorkingFolder, StringComparison.CurrentCultureIgnoreCase) == 0)
      {
        return new OperationResult(OperationStatusTypes.ValidationFailure,
          "Operation not allowed on root, please specify the sub directory.");
      }
      try
      {
        var r = new Microsoft.TeamFoundation.VersionControl.Client.GetRequest(itemPath, isFile ? Microsoft.TeamFoundation.VersionControl.Client.RecursionType.None : Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full,
          Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest);

        // Preview reports what would change without touching local files. Recursion is None for a
        // file and Full for a folder.
        getStatus = mWorkspace.Get(new Microsoft.TeamFoundation.VersionControl.Client.GetRequest(new Microsoft.TeamFoundation.VersionControl.Client.ItemSpec(itemPath,
          isFile ?
          Microsoft.TeamFoundation.VersionControl.Client.RecursionType.None :
          Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full)
        , Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest)
        , Microsoft.TeamFoundation.VersionControl.Client.GetOptions.Preview);

        if (getStatus.NumOperations == 0)
        {
          return new OperationResult(OperationStatusTypes.Success, "No need to get, all items are already upto date.");
        }

        r = new Microsoft.TeamFoundation.VersionControl.Client.GetRequest(itemPath, isFile ? Microsoft.TeamFoundation.VersionControl.Client.RecursionType.None : Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full,
          Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest);

        getStatus = mWorkspace.Get(r, Microsoft.TeamFoundation.VersionControl.Client.GetOptions.Overwrite);

        Microsoft.TeamFoundation.VersionControl.Client.Failure[] failures = getStatus.GetFailures();
        // Conflicts are resolved only when the failure array exists and is empty. Any failure
        // skips this step, and GetOperationResult then reports Failed with the messages.
        if (failures != null && failures.Length == 0)
        {
          //If there are any conflicts , resolve them by accepting the server version
          Microsoft.TeamFoundation.VersionControl.Client.Conflict[] conflcts = mWorkspace.QueryConflicts(new string[] { itemPath }, true);
          for (int i = 0; i < conflcts.Length; i++)
          {
            // File conflicts whose local change includes a lock are left alone. Every other
            // conflict, including all folder conflicts, takes the server version.
            if ((conflcts[i].BaseItemType != Microsoft.TeamFoundation.VersionControl.Client.ItemType.File) ||
              (conflcts[i].YourChangeType & Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Lock) != Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Lock)
            {
              conflcts[i].Resolution = Microsoft.TeamFoundation.VersionControl.Client.Resolution.AcceptTheirs;
              mWorkspace.ResolveConflict(conflcts[i]);
            }
          }
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
        return new OperationResult(OperationStatusTypes.Failed, null, e);
      }
      return GetOperationResult(getStatus);
    }

    /// <summary>
    /// Syncs the workspace to the state recorded by a label, built from the label's name and scope.
    /// A preview with zero operations returns success early. After a successful overwrite get,
    /// every conflict under the label scope takes the server version, with no exception for locks.
    /// </summary>
    public OperationResult Get(ISCVersionControlLabel vcLabel)
    {
      Microsoft.TeamFoundation.VersionControl.Client.LabelVersionSpec labelVersionSpec = null;
      OperationResult operationResult = null;
      try
      {
        labelVersionSpec = new Microsoft.TeamFoundation.VersionControl.Client.LabelVersionSpec(vcLabel.Name, vcLabel.Scope);

        var getStatus = mWorkspace.Get(labelVersionSpec, Microsoft.TeamFoundation.VersionControl.Client.GetOptions.Preview);
        if (getStatus.NumOperations == 0)
        {
          return new OperationResult(OperationStatusTypes.Success, "No need to get, all items are already according to label state.");
        }

        getStatus = mWorkspace.Get(labelVersionSpec, Microsoft.TeamFoundation.VersionControl.Client.GetOptions.Overwrite);
        operationResult = GetOperationResult(getStatus);
        if (operationResult.OperationStatus == OperationStatusTypes.Success)
        {
          Microsoft.TeamFoundation.VersionControl.Client.Conflict[] conflicts = mWorkspace.QueryConflicts(new string[] { vcLabel.Scope }, true);
          for (int i = 0; i < conflicts.Length; i++)
          {
            conflicts[i].Resolution = Microsoft.TeamFoundation.VersionControl.Client.Resolution.AcceptTheirs;
            mWorkspace.ResolveConflict(conflicts[i]);
          }
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
        operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
      }
      return operationResult;
    }

    /// <summary>
    /// Gets the files touched by one changeset at that changeset's version. The argument must be a
    /// ScChangeset, because its wrapped TFS changeset supplies the items. Any other type makes the
    /// as-cast yield null, the access throw, and the catch return Failed.
    /// </summary>
    public OperationResult Get(ISCChangeset changeSet)
    {
      Microsoft.TeamFoundation.VersionControl.Client.ChangesetVersionSpec changesetVersionSpec = null;
      OperationResult operationResult = null;
      try
      {
        Microsoft.TeamFoundation.VersionControl.Client.Changeset cs = (changeSet as ScChangeset).ChangesetInternal;
        // Server paths of every change, in change order, go into a single get with full recursion
        // at the changeset's version.
        string[] arr = new string[cs.Changes.Length];
        for (int i = 0; i < cs.Changes.Length; i++)
        {
          arr[i] = cs.Changes[i].Item.ServerItem;
        }
        changesetVersionSpec = new Microsoft.TeamFoundation.VersionControl.Client.ChangesetVersionSpec(changeSet.ChangesetId);
        operationResult = GetOperationResult(mWorkspace.Get(arr, changesetVersionSpec, Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full, Microsoft.TeamFoundation.VersionControl.Client.GetOptions.Overwrite));
        if (operationResult.OperationStatus == OperationStatusTypes.Success)
        {
          string[] changeItems = new string[cs.Changes.Length];
          for (int i = 0; i < cs.Changes.Length; i++)
          {
            changeItems[i] = cs.Changes[i].Item.ServerItem;
          }
          // A changeset with no changes skips the conflict query. Otherwise every conflict on
          // those items takes the server version.
          if (changeItems.Length > 0)
          {
            Microsoft.TeamFoundation.VersionControl.Client.Conflict[] conflicts = mWorkspace.QueryConflicts(changeItems, true);
            for (int i = 0; i < conflicts.Length; i++)
            {
              conflicts[i].Resolution = Microsoft.TeamFoundation.VersionControl.Client.Resolution.AcceptTheirs;
              mWorkspace.ResolveConflict(conflicts[i]);
            }
          }
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
        operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
      }
      return operationResult;
    }

    /// <summary>
    /// Wraps each TFS working-folder mapping. Any failure while reading them yields an empty array
    /// instead of null.
    /// </summary>
    public ISCWorkingFolder[] Folders
    {
      get
      {
        SCWorkingFolder[] scWorkingFolders = null;
        try
        {
          Microsoft.TeamFoundation.VersionControl.Client.WorkingFolder[] arrFolders = mWorkspace.Folders;
          scWorkingFolders = new SCWorkingFolder[arrFolders.Length];
          for (int i = 0; i < arrFolders.Length; i++)
          {
            scWorkingFolders[i] = new SCWorkingFolder(arrFolders[i]);
          }
          return scWorkingFolders;
        }
        catch (Exception e)
        {
          Helper.Log(LogLevel.Error, e);
          return new ISCWorkingFolder[0];
        }
      }
    }

    /// <summary>
    /// Returns the number of items the server pended for add, or -1 when the call throws.
    /// </summary>
    public int PendAdd(string path)
    {
      int result = -1;
      try
      {
        result = mWorkspace.PendAdd(path);
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    /// <summary>
    /// Same as PendAdd(path), but the caller chooses whether folders are added recursively.
    /// </summary>
    public int PendAdd(string path, bool isRescursive)
    {
      int result = -1;
      try
      {
        result = mWorkspace.PendAdd(path, isRescursive);
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    /// <summary>
    /// Wraps every pending change of the workspace. An exception gives an empty array.
    /// </summary>
    public ISCPendingChange[] GetPendingChanges()
    {
      SCPendingChange[] scPendingChanges = null;
      try
      {
        Microsoft.TeamFoundation.VersionControl.Client.PendingChange[] arrPendingChanges = mWorkspace.GetPendingChanges();
        scPendingChanges = new SCPendingChange[arrPendingChanges.Length];
        for (int i = 0; i < arrPendingChanges.Length; i++)
        {
          scPendingChanges[i] = new SCPendingChange(arrPendingChanges[i]);
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
        return new ISCPendingChange[0];
      }
      return scPendingChanges;
    }

    /// <summary>
    /// Pending changes for one item path, with the same empty-array result on failure.
    /// </summary>
    public ISCPendingChange[] GetPendingChanges(string item)
    {
      Helper.Log(LogLevel.Debug, "GetPendingChanges(string item).Start!");
      SCPendingChange[] scPendingChanges = null;
      try
      {
        Microsoft.TeamFoundation.VersionControl.Client.PendingChange[] arrPendingChanges = mWorkspace.GetPendingChanges(item);
        scPendingChanges = new SCPendingChange[arrPendingChanges.Length];
        for (int i = 0; i < arrPendingChanges.Length; i++)
        {
          scPendingChanges[i] = new SCPendingChange(arrPendingChanges[i]);
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
        return new ISCPendingChange[0];
      }
      Helper.Log(LogLevel.Debug, "GetPendingChanges(string item).End!");
      return scPendingChanges;
    }

    /// <summary>
    /// Recursion goes through GetRecursionType, so values other than OneLevel and Full become None.
    /// </summary>
    public ISCPendingChange[] GetPendingChanges(string item, SCRecursionType recursion)
    {
      SCPendingChange[] scPendingChanges = null;
      try
      {
        Microsoft.TeamFoundation.VersionControl.Client.PendingChange[] pendChanges =
          mWorkspace.GetPendingChanges(item, GetRecursionType(recursion));
        scPendingChanges = new SCPendingChange[pendChanges.Length];
        for (int i = 0; i < pendChanges.Length; i++)
        {
          scPendingChanges[i] = new SCPendingChange(pendChanges[i]);
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
        return new ISCPendingChange[0];
      }
      return scPendingChanges;
    }

    /// <summary>
    /// Checks in the given pending changes. Returns the new changeset number, 0 when the server
    /// created none, or -1 when changes is null or empty or any exception escapes. After a positive
    /// result the locks on every changed server item are released. An exception whose message
    /// starts with ERR_CODE_CONFLICT gets one more resolve-and-check-in round.
    /// </summary>
    public int CheckIn(ISCPendingChange[] changes, string comment)
    {
      Helper.Log(LogLevel.Debug, "SCWorkspace.CheckIn.Start!");
      int result = -1;
      try
      {
        // An impersonated check-in with no comment gets the default comment naming the logged-in
        // user. A comment supplied by the caller is kept unchanged.
        if (mScImpersonated && string.IsNullOrEmpty(comment))
        {
          comment = string.Format(CHECK_IN_IMPERSONATED_COMMENT, mLoggedInUserInfo.LoggedInUser);
        }
        if (changes != null && changes.Length > 0)
        {
          // Resolving conflicts with AcceptYours first keeps the local content, so the submitted
          // changes are not replaced by the server copy.
          DetectNResolveConflict(changes);
          try
          {
            result = mWorkspace.CheckIn(GetPendingChanges(changes), comment);
            Helper.Log(LogLevel.Debug, "SCWorkspace.CheckIn after mWorkspace.CheckIn!");
            if (result > 0)
            {
              ReleaseFiles(changes);
            }
            else if (result == 0 && changes.Length > 0)
            {
              // After a zero result, locks are still released if the first change's local item
              // shows no pending changes left. Only that first change is probed.
              var isPendingChanges = GetPendingChanges(changes[0].LocalItem);
              if (isPendingChanges != null && isPendingChanges.Length == 0)
              {
                ReleaseFiles(changes);
              }
            }
          }
          catch (Exception inner)
          {
            Helper.Log(LogLevel.Error, inner);
            // Only a message starting with the conflict code gets a retry, and the retry runs
            // once. An exception from the retry goes to the outer catch and leaves result at -1.
            if (inner.Message.StartsWith(ERR_CODE_CONFLICT))
            {
              DetectNResolveConflict(changes);
              result = mWorkspace.CheckIn(GetPendingChanges(changes), comment);
              if (result > 0)
              {
                ReleaseFiles(changes);
              }
              else if (result == 0 && changes.Length > 0)
              {
                var isPendingChanges = GetPendingChanges(changes[0].LocalItem);
                if (isPendingChanges != null && isPendingChanges.Length == 0)
                {
                  ReleaseFiles(changes);
                }
              }
            }
            else
            {
              Helper.Log(LogLevel.Error, inner);
              // Rethrown to the outer catch, which logs it again and returns -1, so callers of
              // CheckIn never see it.
              throw inner;
            }
          }
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      Helper.Log(LogLevel.Debug, "SCWorkspace.CheckIn.End!");
      return result;
    }

    /// <summary>
    /// Pends an edit on serverPath and then takes the shared lock, so an edit is kept only when
    /// this user obtains the lock. If the manager already reports a lock, nothing is pended and -1
    /// is returned. If locking fails, the edit is undone: Undo returning 1 makes the result -1,
    /// while Undo returning 0 leaves 0.
    /// </summary>
    public int PendEdit(string serverPath, bool useLatestVersion = true)
    {
      int result = -1;

      try
      {
        // The lock check comes before the edit, so an item the manager reports as locked is never
        // pended.
        if (IsFileLocked(serverPath, useLatestVersion))
        {
          Helper.Log(LogLevel.Error, "File: '" + serverPath + "' is already locked.");
        }
        else
        {
          result = mWorkspace.PendEdit(new string[] { serverPath });
          if (result > 0)
          {
            bool isLocked = LockFile(serverPath, useLatestVersion);
            if (isLocked)
            {
              Helper.Log(LogLevel.Debug, "File is successfully Locked: " + serverPath);
            }
            else
            {
              Helper.Log(LogLevel.Error, "Unable to lock file: " + serverPath);
              result = mWorkspace.Undo(new string[] { serverPath });
              if (result > 0)
              {
                Helper.Log(LogLevel.Debug, "Since file is failed to locked, so pending changes are undone.");
                result = -1;
              }
              else
              {
                Helper.Log(LogLevel.Error, "File is failed to lock and undo pending changes is also failed. FILE:" + serverPath);
              }
            }
          }
          else
          {
            Helper.Log(LogLevel.Error, "Failed to pendEdit. FILE:" + serverPath);
          }
        }
      }
      catch (Exception e)
      {
        result = -1;
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    /// <summary>
    /// Returns the number of deletes pended, or -1 when the call throws.
    /// </summary>
    public int PendDelete(string path, SCRecursionType recursion)
    {
      int result = -1;
      try
      {
        result = mWorkspace.PendDelete(path, GetRecursionType(recursion));
        // The lock is released once a change was pended; paths with no extension are treated
        // as folders and never released.
        if (result > 0 && System.IO.Path.HasExtension(path))
        {
          ReleaseFile(path);
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    /// <summary>
    /// Deletes the workspace on the server. Returns false if the call throws.
    /// </summary>
    public bool Delete()
    {
      bool result = false;
      try
      {
        result = mWorkspace.Delete();
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    /// <summary>
    /// Undoes pending changes on one item and releases its lock when anything was undone. Unlike
    /// the recursive overload, this overload makes no extension check.
    /// </summary>
    public int Undo(string item)
    {
      int result = -1;
      try
      {
        result = mWorkspace.Undo(item);
        if (result > 0)
        {
          ReleaseFile(item);
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    public int Undo(string item, SCRecursionType recursion)
    {
      int result = -1;
      try
      {
        result = mWorkspace.Undo(item, GetRecursionType(recursion));
        // The lock is released once any change was undone; paths with no extension are treated
        // as folders and never released.
        if (result > 0 && System.IO.Path.HasExtension(item))
        {
          ReleaseFile(item);
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    public int Undo(ISCPendingChange[] pendingChanges)
    {
      int result = -1;
      try
      {
        result = mWorkspace.Undo(GetPendingChanges(pendingChanges));
        // Locks are released once any change was undone.
        if (result > 0)
        {
          ReleaseFiles(pendingChanges);
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    /// <summary>
    /// Undoes one path. With forceToReleaseFile the lock is released even when Undo returns 0, so a
    /// lock can be cleared for a file that has nothing pending.
    /// </summary>
    public int Undo(string serverFilePath, bool forceToReleaseFile)
    {
      int result = -1;
      try
      {
        result = mWorkspace.Undo(serverFilePath);
        if (forceToReleaseFile || result > 0)
        {
          ReleaseFile(serverFilePath);
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      return result;
    }

    public string WorkingFolder
    {
      get { return mWorkingFolder; }
    }

    /// <summary>
    /// Looks up one non-deleted file by server path and pairs it with details of its latest
    /// changeset. Returns null when no entry matches or the lookup throws before a match. If
    /// reading the changeset fails after a match, the item is still returned, with changeset ID -1
    /// and an empty committer and comment.
    /// </summary>
    public ISCExtendedItem GetItemStatus(string serverFilePath)
    {
      Helper.Log(LogLevel.Debug, "SCWorkSpace.GetItemStatus::Start");
      Microsoft.TeamFoundation.VersionControl.Client.ExtendedItem extItem = null;
      string checkedInBy = string.Empty;
      string comment = string.Empty;
      int csId = -1;

      ISCExtendedItem extendedItem;
      try
      {
        Microsoft.TeamFoundation.VersionControl.Client.ItemSpec itemSpec = new Microsoft.TeamFoundation.VersionControl.Client.ItemSpec(serverFilePath, Microsoft.TeamFoundation.VersionControl.Client.RecursionType.None);

        var extItems = mWorkspace.GetExtendedItems(new Microsoft.TeamFoundation.VersionControl.Client.ItemSpec[] { itemSpec },
                                                   Microsoft.TeamFoundation.VersionControl.Client.DeletedState.NonDeleted,
                                                   Microsoft.TeamFoundation.VersionControl.Client.ItemType.File);
        // extItems[0] holds the results for the only ItemSpec passed in. The first entry whose
        // SourceServerItem equals the path, ignoring case, is chosen.
        foreach (Microsoft.TeamFoundation.VersionControl.Client.ExtendedItem ei in extItems[0])
        {
          if (string.Compare(ei.SourceServerItem, serverFilePath, StringComparison.CurrentCultureIgnoreCase) == 0)
          {
            extItem = ei;
            break;
          }
        }
        // An entry with a positive DeletionId is treated as absent, even though the query asked
        // for non-deleted items.
        if (extItem != null && extItem.DeletionId > 0)
        {
          extItem = null;
        }
        if (extItem != null)
        {
          // VersionLatest gives the changeset of the item's newest version, whose ID, committer
          // and comment go into the result.
          var cs = mWorkspace.VersionControlServer.GetChangeset(extItem.VersionLatest);
          if (cs != null)
          {
            {
              csId = cs.ChangesetId;
              if (string.IsNullOrEmpty(cs.Committer) == false) { checkedInBy = cs.Committer; }
              if (string.IsNullOrEmpty(cs.Comment) == false) { comment = cs.Comment; }
            }
          }
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }

      if (extItem == null)
      {
        Helper.Log(LogLevel.Debug, "SCWorkSpace.GetItemStatus::End with null");
        return null;
      }
      extendedItem = new SCExtendedItem(extItem, checkedInBy, comment, mIdentity, mFileLockingManager, csId);
      Helper.Log(LogLevel.Debug, "SCWorkSpace.GetItemStatus::End");
      return extendedItem;
    }

    /// <summary>
    /// Queries labels of any name and owner within scope, without their item lists. A failed query
    /// leaves the zero-length array, so an empty result is returned.
    /// </summary>
    public ISCVersionControlLabel[] GetLabels(string scope)
    {
      Microsoft.TeamFoundation.VersionControl.Client.VersionControlLabel[] versionControlLabels = new Microsoft.TeamFoundation.VersionControl.Client.VersionControlLabel[0];
      try
      {
        versionControlLabels = mWorkspace.VersionControlServer.QueryLabels(null, scope, null, false);
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      ISCVersionControlLabel[] arrLabels = GetSCVersonControlLabel(versionControlLabels);
      return arrLabels;
    }

    /// <summary>
    /// Uses mSourceSafeName as the label scope.
    /// </summary>
    public ISCVersionControlLabel[] GetLabels()
    {
      return GetLabels(mSourceSafeName);
    }

    /// <summary>
    /// Returns the full recursive history of path from changeset 1 to latest, changes included,
    /// with each changeset wrapped with the work item project and credentials. Count() and the
    /// foreach each enumerate the query result. A failed query leaves the empty array.
    /// </summary>
    public ISCChangeset[] GetChangeSets(string path)
    {
      IEnumerable<Microsoft.TeamFoundation.VersionControl.Client.Changeset> csHistory = null;
      ISCChangeset[] csets = new ISCChangeset[0];
      try
      {
        csHistory = mWorkspace.VersionControlServer.QueryHistory(path, Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest,
          0, Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full, null,
          Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.ParseSingleSpec("C1", null),
          Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest, int.MaxValue, true, false).Cast<Microsoft.TeamFoundation.VersionControl.Client.Changeset>();
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      if (null != csHistory)
      {
        int cntr = 0;
        csets = new ISCChangeset[csHistory.Count()];
        foreach (Microsoft.TeamFoundation.VersionControl.Client.Changeset cs in csHistory)
        {
          csets[cntr++] = new ScChangeset(cs, mWiProject, mCredentials);
        }
      }
      return csets;
    }

    /// <summary>
    /// Labels scope and everything below it at the latest version, passing LabelChildOption.Replace
    /// to CreateLabel. On success the message carries the status of the first label result. If the
    /// server returns no results the method returns null; an exception returns Failed.
    /// </summary>
    public OperationResult AddLabel(string label, string scope, string comment)
    {
      Microsoft.TeamFoundation.VersionControl.Client.LabelItemSpec lis = new Microsoft.TeamFoundation.VersionControl.Client.LabelItemSpec(new Microsoft.TeamFoundation.VersionControl.Client.ItemSpec(scope, Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full),
                                 Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest, false);
      Microsoft.TeamFoundation.VersionControl.Client.LabelResultStatus labelStatus;
      OperationResult operationResult = null;
      try
      {
        // Same default-comment rule as CheckIn: applied only when impersonating and no comment was
        // given.
        if (mScImpersonated && string.IsNullOrEmpty(comment))
        {
          comment = string.Format(CHECK_IN_IMPERSONATED_COMMENT, mLoggedInUserInfo.LoggedInUser);
        }
        Microsoft.TeamFoundation.VersionControl.Client.VersionControlLabel vcl = new Microsoft.TeamFoundation.VersionControl.Client.VersionControlLabel(mWorkspace.VersionControlServer, label, null, scope, comment);
        Microsoft.TeamFoundation.VersionControl.Client.LabelResult[] lresults = mWorkspace.VersionControlServer.CreateLabel(vcl, new Microsoft.TeamFoundation.VersionControl.Client.LabelItemSpec[] { lis }, Microsoft.TeamFoundation.VersionControl.Client.LabelChildOption.Replace);
        if (lresults.Length > 0)
        {
          labelStatus = lresults[0].Status;
          operationResult = new OperationResult(OperationStatusTypes.Success, "Label created with status : " + labelStatus.ToString());
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
        operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
      }
      return operationResult;
    }

    /// <summary>
    /// Each permission property masks the workspace's effective permissions and is true only when
    /// that single flag is set.
    /// </summary>
    public bool HasReadPermission
    {
      get
      {
        return (mWorkspace.EffectivePermissions & Microsoft.TeamFoundation.VersionControl.Client.WorkspacePermissions.Read) == Microsoft.TeamFoundation.VersionControl.Client.WorkspacePermissions.Read;
      }
    }

    public bool HasAdministratorPermission
    {
      get
      {
        return (mWorkspace.EffectivePermissions & Microsoft.TeamFoundation.VersionControl.Client.WorkspacePermissions.Administer) == Microsoft.TeamFoundation.VersionControl.Client.WorkspacePermissions.Administer;
      }
    }

    public bool HasCheckInPermission
    {
      get
      {
        return (mWorkspace.EffectivePermissions & Microsoft.TeamFoundation.VersionControl.Client.WorkspacePermissions.CheckIn) == Microsoft.TeamFoundation.VersionControl.Client.WorkspacePermissions.CheckIn;
      }
    }

    public bool HasUsePermission
    {
      get
      {
        return (mWorkspace.EffectivePermissions & Microsoft.TeamFoundation.VersionControl.Client.WorkspacePermissions.Use) == Microsoft.TeamFoundation.VersionControl.Client.WorkspacePermissions.Use;
      }
    }

    /// <summary>
    /// No exception handling here: errors from PendRename and Map reach the caller directly.
    /// </summary>
    public int PendRename(string oldPath, string newPath)
    {
      return mWorkspace.PendRename(oldPath, newPath);
    }

    public void Map(string serverPath, string localFolder)
    {
      mWorkspace.Map(serverPath, localFolder);
    }

    /// <summary>
    /// Defaults to any item type with full recursion.
    /// </summary>
    public IList<ISCExtendedItem> GetServerItems(string serverFilePath)
    {
      return GetServerItems(serverFilePath, ExtendedItemType.Any, ItemSpecRecursionType.Full);
    }

    /// <summary>
    /// Returns non-deleted extended items under serverFilePath, each paired with details of its
    /// latest changeset. Both enum parameters are cast straight to the TFS ItemType and
    /// RecursionType, so their numeric values must line up with those enums. Returns null when no
    /// item was enumerated, including a failure before the first one. A later failure keeps the
    /// items added so far.
    /// </summary>
    public IList<ISCExtendedItem> GetServerItems(string serverFilePath, ExtendedItemType itemType, ItemSpecRecursionType itemRecursionType)
    {
      List<ISCExtendedItem> extItems = new List<ISCExtendedItem>();
      Microsoft.TeamFoundation.VersionControl.Client.ExtendedItem extItem = null;

      string checkedInBy = string.Empty;
      string comment = string.Empty;
      int csId = -1;

      Microsoft.TeamFoundation.VersionControl.Client.Changeset cs = null;

      try
      {
        Microsoft.TeamFoundation.VersionControl.Client.ItemSpec itemSpec = new Microsoft.TeamFoundation.VersionControl.Client.ItemSpec(serverFilePath, (Microsoft.TeamFoundation.VersionControl.Client.RecursionType)itemRecursionType);
        var extendedItems = mWorkspace.GetExtendedItems(new Microsoft.TeamFoundation.VersionControl.Client.ItemSpec[] { itemSpec },
                                                    Microsoft.TeamFoundation.VersionControl.Client.DeletedState.NonDeleted,
                                                    (Microsoft.TeamFoundation.VersionControl.Client.ItemType)itemType);
        foreach (Microsoft.TeamFoundation.VersionControl.Client.ExtendedItem ei in extendedItems[0])
        {
          extItem = ei;
          if (extItem == null || extItem.DeletionId <= 0)
          {
            // The latest changeset's ID, committer and comment are attached to the item being
            // added.
            cs = mWorkspace.VersionControlServer.GetChangeset(extItem.VersionLatest);
            if (cs != null)
            {
              {
                csId = cs.ChangesetId;
                if (string.IsNullOrEmpty(cs.Committer) == false) { checkedInBy = cs.Committer; }
                if (string.IsNullOrEmpty(cs.Comment) == false) { comment = cs.Comment; }
              }
            }
            extItems.Add(new SCExtendedItem(extItem, checkedInBy, comment, mIdentity, mFileLockingManager, csId));
          }
        }
      }
      catch (Exception e)
      {
        Helper.Log(LogLevel.Error, e);
      }
      finally
      {
        if (cs != null)
        {
          cs = null;
        }
      }

      if (extItem == null)
      {
        return null;
      }

      return extItems;
    }

    /// <summary>
    /// Returns the CreationDate of the first changeset, in the order the history query yields them,
    /// that holds a change with the Add flag set; Add combined with other flags also counts.
    /// DateTime.MaxValue marks an empty path, no history, or no such changeset. Exceptions from the
    /// history query are not caught.
    /// </summary>
    public DateTime GetCreationDateTime(string serverFilePath)
    {
      DateTime dtCreatedOn = DateTime.MaxValue;
      if (string.IsNullOrEmpty(serverFilePath) == false)
      {
        var allItems = GetAllHistory(serverFilePath);
        bool isFound = false;
        if (allItems != null)
        {
          foreach (Microsoft.TeamFoundation.VersionControl.Client.Changeset cs in allItems)
          {
            if (cs != null && cs.Changes != null && cs.Changes.Length > 0)
            {
              foreach (Microsoft.TeamFoundation.VersionControl.Client.Change c in cs.Changes)
              {
                if (c.ChangeType.HasFlag(Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Add))
                {
                  dtCreatedOn = cs.CreationDate;
                  isFound = true;
                  break;
                }
              }
              if (isFound)
              {
                break;
              }
            }
          }
        }
      }
      return dtCreatedOn;
    }

    /// <summary>
    /// Same search as GetCreationDateTime, but returns the committer's display name. Returns an
    /// empty string when the path is empty or nothing matches.
    /// </summary>
    public string GetCreatedBy(string serverFilePath)
    {
      string createdBy = string.Empty;
      if (string.IsNullOrEmpty(serverFilePath) == false)
      {
        var allItems = GetAllHistory(serverFilePath);
        bool isFound = false;
        if (allItems != null)
        {
          foreach (Microsoft.TeamFoundation.VersionControl.Client.Changeset cs in allItems)
          {
            if (cs != null && cs.Changes != null && cs.Changes.Length > 0)
            {
              foreach (Microsoft.TeamFoundation.VersionControl.Client.Change c in cs.Changes)
              {
                if (c.ChangeType.HasFlag(Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Add))
                {
                  createdBy = cs.CommitterDisplayName;
                  isFound = true;
                  break;
                }
              }
              if (isFound)
              {
                break;
              }
            }
          }
        }
      }
      return createdBy;
    }

    /// <summary>
    /// Takes the CreationDate of the first changeset the history query yields. Returns
    /// DateTime.MaxValue when the path is empty, there is no history, or that first entry is null.
    /// </summary>
    public DateTime GetLatestUpdateDateTime(string serverFilePath)
    {
      DateTime dtUpdatedOn = DateTime.MaxValue;
      if (string.IsNullOrEmpty(serverFilePath) == false)
      {
        var allItems = GetAllHistory(serverFilePath);
        if (allItems != null)
        {
          foreach (Microsoft.TeamFoundation.VersionControl.Client.Changeset cs in allItems)
          {
            if (cs == null)
            {
              break;
            }
            dtUpdatedOn = cs.CreationDate;
            break;
          }
        }
      }
      return dtUpdatedOn;
    }

    public bool IsDeleted
    {
      get { return mWorkspace.IsDeleted; }
    }

    public bool IsGitMode
    {
      get { return false; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// History for a single item without recursion, from changeset 1 to latest, changes included,
    /// with no practical count limit. Callers enumerate the result directly, so query errors
    /// surface to them.
    /// </summary>
    private System.Collections.IEnumerable GetAllHistory(string serverItem)
    {
      System.Collections.IEnumerable retVal = mWorkspace.VersionControlServer.QueryHistory(serverItem, Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest,
                      0, Microsoft.TeamFoundation.VersionControl.Client.RecursionType.None, null,
                      new Microsoft.TeamFoundation.VersionControl.Client.ChangesetVersionSpec(1),
                      Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest, int.MaxValue, true, false);


      return retVal;
    }

    private bool IsFileLocked(string filePath, bool useLatestVersion=true)
    {
      return mFileLockingManager.IsFileLocked(filePath, false);
    }

    private bool LockFile(string filePath, bool useLatestVersion=true)
    {
      return mFileLockingManager.LockFile(filePath);
    }

    internal bool ReleaseFile(string filePath)
    {
      return mFileLockingManager.ReleaseFile(filePath);
    }
    internal bool ReleaseFiles(string[] filePaths)
    {
      return mFileLockingManager.ReleaseFiles(filePaths);
    }
    /// <summary>
    /// Releases the lock of each distinct server item among the changes, in first-seen order.
    /// Several changes on one item cause one release, and the manager's return values are ignored.
    /// </summary>
    private void ReleaseFiles(ISCPendingChange[] changes)
    {
      Helper.Log(LogLevel.Debug, "SCWorkspace.ReleaseFiles:: Start!");
      List<string> filesToRelease = new List<string>();
      string currentItem = string.Empty;
      Helper.Log(LogLevel.Debug, "SCWorkspace.ReleaseFiles:: changes.Length!= " + changes.Length.ToString());
      for (int i = 0; i < changes.Length; i++)
      {
        currentItem = changes[i].ServerItem;
        if (filesToRelease.Contains(currentItem) == false)
        {
          filesToRelease.Add(currentItem);
        }
      }
      Helper.Log(LogLevel.Debug, "SCWorkspace.ReleaseFiles:: filesToRelease.Count!= " + filesToRelease.Count.ToString());
      for (int i = 0; i < filesToRelease.Count; i++)
      {
        mFileLockingManager.ReleaseFile(filesToRelease[i]);
      }
      Helper.Log(LogLevel.Debug, "SCWorkspace.ReleaseFiles:: End!");
    }

    /// <summary>
    /// Resolves every conflict on the changes' server items by keeping the local version, so the
    /// following check-in submits the workspace content.
    /// </summary>
    private void DetectNResolveConflict(ISCPendingChange[] changes)
    {
      Helper.Log(LogLevel.Debug, "SCWorkspace.DetectNResolveConflict:: Start!");
      Microsoft.TeamFoundation.VersionControl.Client.Conflict[] arrConflicts = null;
      string[] items = new string[changes.Length];
      for (int i = 0; i < changes.Length; i++)
      {
        items[i] = changes[i].ServerItem;
      }
      arrConflicts = mWorkspace.QueryConflicts(items, true);

      for (int i = 0; i < arrConflicts.Length; i++)
      {
        arrConflicts[i].Resolution = Microsoft.TeamFoundation.VersionControl.Client.Resolution.AcceptYours;
        mWorkspace.ResolveConflict(arrConflicts[i]);
      }
      Helper.Log(LogLevel.Debug, "SCWorkspace.DetectNResolveConflict:: End!");
    }

    /// <summary>
    /// Maps the interface enum to TFS recursion. OneLevel and Full map directly; any other value
    /// becomes None.
    /// </summary>
    private Microsoft.TeamFoundation.VersionControl.Client.RecursionType GetRecursionType(SCRecursionType tfsRecursionType)
    {
      Microsoft.TeamFoundation.VersionControl.Client.RecursionType result = Microsoft.TeamFoundation.VersionControl.Client.RecursionType.None;
      switch (tfsRecursionType)
      {
        case SCRecursionType.OneLevel:
          result = Microsoft.TeamFoundation.VersionControl.Client.RecursionType.OneLevel;
          break;
        case SCRecursionType.Full:
          result = Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full;
          break;
      }
      return result;
    }

    /// <summary>
    /// Turns a get status into a result. A null status gives Failed, and no failures gives the
    /// shared SuccessWithNoMessage value. Otherwise the result is Failed, carrying every failure's
    /// formatted message, each followed by a newline.
    /// </summary>
    private OperationResult GetOperationResult(Microsoft.TeamFoundation.VersionControl.Client.GetStatus getStatus)
    {
      if (getStatus == null)
      {
        return new OperationResult(OperationStatusTypes.Failed);
      }
      OperationResult operationResult = OperationResult.SuccessWithNoMessage;
      Microsoft.TeamFoundation.VersionControl.Client.Failure[] failures = getStatus.GetFailures();
      if (failures != null && failures.Length > 0)
      {
        operationResult = new OperationResult(OperationStatusTypes.Failed);
        StringBuilder sbErrMesages = new StringBuilder();
        for (int i = 0; i < failures.Length; i++)
        {
          sbErrMesages.Append(failures[i].GetFormattedMessage());
          sbErrMesages.Append(Environment.NewLine);
        }
        operationResult.Message = sbErrMesages.ToString();
      }
      return operationResult;
    }

    /// <summary>
    /// Unwraps interface changes to the TFS pending changes they hold. Each element must be an
    /// SCPendingChange; any other type makes the as-cast give null and the property read throw.
    /// </summary>
    private Microsoft.TeamFoundation.VersionControl.Client.PendingChange[] GetPendingChanges(ISCPendingChange[] changes)
    {
      Helper.Log(LogLevel.Debug, "GetPendingChanges(ISCPendingChange[] changes).Start!");
      Microsoft.TeamFoundation.VersionControl.Client.PendingChange[] pendChanges = new Microsoft.TeamFoundation.VersionControl.Client.PendingChange[changes.Length];
      for (int i = 0; i < changes.Length; i++)
      {
        pendChanges[i] = (changes[i] as SCPendingChange).PendingChangeInternal;
      }
      Helper.Log(LogLevel.Debug, "GetPendingChanges(ISCPendingChange[] changes).End!");
      return pendChanges;
    }

    /// <summary>
    /// Wraps labels one to one. GetLabels passes a zero-length array when its query fails, so this
    /// method never receives null from that path.
    /// </summary>
    private SCVersionControlLabel[] GetSCVersonControlLabel(Microsoft.TeamFoundation.VersionControl.Client.VersionControlLabel[] labels)
    {
      SCVersionControlLabel[] scLabels = new SCVersionControlLabel[labels.Length];
      for (int i = 0; i < labels.Length; i++)
      {
        scLabels[i] = new SCVersionControlLabel(labels[i]);
      }
      return scLabels;
    }

    public string GetLocalItemForServerItem(string serverItem)
    {
      return mWorkspace.GetLocalItemForServerItem(serverItem);
    }

    /// <summary>
    /// Returns the manager's list of checked-out file entries as it is.
    /// </summary>
    public List<Tuple<string, string, string>> GetCheckOutFilesInfo()
    {
      List<Tuple<string, string, string>> lockInfo = mFileLockingManager.GetCheckOutFilesInfo();
      return lockInfo;
    }

    #endregion
  }
}

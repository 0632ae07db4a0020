// Stand-in for the Azure DevOps / TFS host, added for the TFS 2017 client (010): the files and folders of the Git
// repositories, one record per version of a path, and the commits that made them (kept with the other lists).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AzureDevOpsStandIn
{
    public partial class GitItemRecord { public Guid RepositoryId; public string Path; public bool IsFolder; public bool Deleted; public string ContentBase64; public string CommitId; }
    public partial class GitCommitRecord { public string CommitId; public Guid RepositoryId; public string Author; public string Comment; public DateTime Date; public List<string> Paths = new List<string>(); }

    public partial class HostStore
    {
        public List<GitItemRecord> GitItems = new List<GitItemRecord>();
        public List<GitCommitRecord> GitCommits = new List<GitCommitRecord>();

        /// <summary>The current version of each path of the repository (deleted paths left out).</summary>
        public IEnumerable<GitItemRecord> GitTree(Guid repositoryId) =>
            GitItems.Where(i => i.RepositoryId == repositoryId).GroupBy(i => i.Path, StringComparer.OrdinalIgnoreCase).Select(g => g.Last()).Where(i => !i.Deleted);
        /// <summary>The repository's newest commit id; forty zeros for an empty repository.</summary>
        public string GitHead(Guid repositoryId) => GitCommits.LastOrDefault(c => c.RepositoryId == repositoryId)?.CommitId ?? new string('0', 40);
    }
}

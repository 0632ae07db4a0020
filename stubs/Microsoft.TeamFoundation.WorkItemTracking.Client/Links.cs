// Stands in for the link and attachment classes of Microsoft.TeamFoundation.WorkItemTracking.Client
// (TFS object model): related, hyper- and external links, link types and ends, attachments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum BaseLinkType { RelatedLink, Hyperlink, ExternalLink }
    public enum Topology { Network, Tree, Dependency }
    public enum LinkValidationExceptionType { Unknown, AddedLinkExists, CircularReference, MultipleParents, LinkTypeNotFound, TargetNotFound }
    public abstract class Link
    {
        public string Comment { get; set; }
        public bool IsLocked { get; set; }
        public bool IsNew { get; internal set; } = true;
        public DateTime AddedDate { get; internal set; } = DateTime.MinValue;
        /// <summary>The removal date that a link still in place answers, as the host gives it.</summary>
        internal static readonly DateTime Active = new DateTime(9999, 1, 1);
        public DateTime RemovedDate { get; internal set; } = Active;
        public abstract BaseLinkType BaseType { get; }
        public RegisteredLinkType ArtifactLinkType => new RegisteredLinkType(GetType().Name);
        internal abstract Link Clone();
        internal abstract string Key { get; }
    }
    public class RegisteredLinkType { public RegisteredLinkType(string name) { Name = name; } public string Name { get; } }
    public class RelatedLink : Link
    {
        public RelatedLink(int relatedId) : this(null, relatedId) { }
        public RelatedLink(WorkItemLinkTypeEnd end, int relatedId) { LinkTypeEnd = end; RelatedWorkItemId = relatedId; }
        public WorkItemLinkTypeEnd LinkTypeEnd { get; internal set; }
        public int RelatedWorkItemId { get; }
        public int SourceId { get; internal set; }
        public override BaseLinkType BaseType => BaseLinkType.RelatedLink;
        internal override Link Clone() => new RelatedLink(LinkTypeEnd, RelatedWorkItemId) { Comment = Comment };
        internal override string Key => "R|" + LinkTypeEnd?.ImmutableName + "|" + RelatedWorkItemId;
    }
    public class Hyperlink : Link
    {
        public Hyperlink(string location) { Location = location; }
        public string Location { get; }
        public override BaseLinkType BaseType => BaseLinkType.Hyperlink;
        internal override Link Clone() => new Hyperlink(Location) { Comment = Comment };
        internal override string Key => "H|" + Location;
    }
    public class ExternalLink : Link
    {
        public ExternalLink(RegisteredLinkType type, string uri) { LinkType = type; LinkedArtifactUri = uri; }
        public RegisteredLinkType LinkType { get; }
        public string LinkedArtifactUri { get; }
        public override BaseLinkType BaseType => BaseLinkType.ExternalLink;
        internal override Link Clone() => new ExternalLink(LinkType, LinkedArtifactUri) { Comment = Comment };
        internal override string Key => "E|" + LinkedArtifactUri;
    }

    /// <summary>The links a work item has now; links removed from it are kept with their RemovedDate for the history.</summary>
    public class LinkCollection : IEnumerable<Link>
    {
        WorkItem owner; List<Link> all = new List<Link>(); List<Link> saved = new List<Link>();
        internal LinkCollection(WorkItem w) { owner = w; }
        public WorkItem WorkItem => owner;
        IEnumerable<Link> Current => all.Where(l => l.RemovedDate == Link.Active);
        internal IEnumerable<Link> All => all;
        internal bool Dirty => all.Any(l => l.IsNew) || saved.Any(l => !all.Contains(l)) || all.Any(l => l.RemovedDate != Link.Active && l.RemovedDate == DateTime.MinValue);
        internal void Set(IEnumerable<Link> links, WorkItem w) { owner = w; all = links.ToList(); saved = all.ToList(); foreach (var l in all.OfType<RelatedLink>()) l.SourceId = w.Id; }
        internal void Reset() { all = saved.ToList(); }
        public int Count => Current.Count();
        public Link this[int i] => Current.ElementAt(i);
        public int Add(Link link)
        {
            if (link is RelatedLink r)
            {
                r.LinkTypeEnd = r.LinkTypeEnd ?? owner.Store.WorkItemLinkTypes.LinkTypeEnds["System.LinkTypes.Related"];
                r.SourceId = owner.Id;
            }
            if (Current.Any(l => l.Key == link.Key)) throw new ValidationException("TF237099: Duplicate work item link.");
            all.Add(link); return Count - 1;
        }
        public void Remove(Link link) { if (link.IsNew) all.Remove(link); else link.RemovedDate = DateTime.MinValue; }
        public void RemoveAt(int i) => Remove(this[i]);
        public void Clear() { foreach (var l in Current.ToList()) Remove(l); }
        public bool Contains(Link link) => Current.Any(l => l == link || l.Key == link.Key);
        public int IndexOf(Link link) => Current.ToList().IndexOf(link);
        public IEnumerator<Link> GetEnumerator() => Current.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A work item link seen from its source work item.</summary>
    public class WorkItemLink
    {
        internal WorkItemLink(WorkItem source, RelatedLink l) { Link = l; SourceId = source.Id; }
        public WorkItemLink(WorkItemLinkTypeEnd end, int sourceId, int targetId) { Link = new RelatedLink(end, targetId); SourceId = sourceId; }
        internal RelatedLink Link { get; }
        public int SourceId { get; }
        public int TargetId => Link.RelatedWorkItemId;
        public WorkItemLinkTypeEnd LinkTypeEnd => Link.LinkTypeEnd;
        public string Comment { get => Link.Comment; set => Link.Comment = value; }
        public bool IsLocked { get => Link.IsLocked; set => Link.IsLocked = value; }
        public DateTime AddedDate => Link.AddedDate;
        public DateTime RemovedDate => Link.RemovedDate;
        public DateTime ChangedDate => RemovedDate != Client.Link.Active ? RemovedDate : AddedDate;
        public DateTime AddedDateUtc => AddedDate.ToUniversalTime();
        public DateTime RemovedDateUtc => RemovedDate == Client.Link.Active ? RemovedDate : RemovedDate.ToUniversalTime();
        public bool IsNew => Link.IsNew;
        public string AddedBy { get; internal set; }
        /// <summary>A link still in place answers the host's "TFS Everyone".</summary>
        public string RemovedBy => RemovedDate == Client.Link.Active ? "TFS Everyone" : null;
    }
    public class WorkItemLinkCollection : ReadOnlyList<WorkItemLink>
    {
        public WorkItemLinkCollection(IEnumerable<WorkItemLink> l) : base(l) { }
        public IEnumerable<WorkItemLink> AddedLinks => Items.Where(l => l.IsNew);
        public IEnumerable<WorkItemLink> DeletedLinks => Items.Where(l => l.Link.RemovedDate == DateTime.MinValue);
    }

    /// <summary>One row of a link query: SourceId 0 marks a top-level item.</summary>
    public struct WorkItemLinkInfo
    {
        public WorkItemLinkInfo(int sourceId, int targetId, int linkTypeId) : this() { SourceId = sourceId; TargetId = targetId; LinkTypeId = linkTypeId; }
        public int SourceId { get; set; }
        public int TargetId { get; set; }
        public int LinkTypeId { get; set; }
        public bool IsLocked { get; set; }
    }

    public class WorkItemLinkType
    {
        public WorkItemLinkType(string refName, string forwardName, string reverseName, int id, string topology, bool directional)
        {
            ReferenceName = refName; Topology = topology;
            ForwardEnd = new WorkItemLinkTypeEnd(this, forwardName, refName + (directional ? "-Forward" : ""), id, true);
            ReverseEnd = !directional ? ForwardEnd : new WorkItemLinkTypeEnd(this, reverseName, refName + "-Reverse", -id, false);
            ForwardEnd.OppositeEnd = ReverseEnd; ReverseEnd.OppositeEnd = ForwardEnd;
        }
        public string ReferenceName { get; }
        public string Topology { get; }
        public Topology LinkTopology => (Topology)Enum.Parse(typeof(Topology), Topology, true);
        public bool IsOneToMany => LinkTopology == Client.Topology.Tree;
        public bool IsNonCircular => LinkTopology != Client.Topology.Network;
        public WorkItemLinkTypeEnd ForwardEnd { get; }
        public WorkItemLinkTypeEnd ReverseEnd { get; }
        public bool IsDirectional => ForwardEnd != ReverseEnd;
        /// <summary>
        /// IsActive is fixed at true in this stub, unlike the library, which reports whether the
        /// link type is still active on the server.
        /// </summary>
        public bool IsActive => true;
        public bool CanDelete => !ReferenceName.StartsWith("System.");
        public bool CanEdit => CanDelete;
        public WorkItemStore Store { get; internal set; }
    }
    public class WorkItemLinkTypeEnd
    {
        internal WorkItemLinkTypeEnd(WorkItemLinkType t, string name, string immutableName, int id, bool forward) { LinkType = t; Name = name; ImmutableName = immutableName; Id = id; IsForwardLink = forward; }
        public WorkItemLinkType LinkType { get; }
        public string Name { get; }
        public string ImmutableName { get; }
        public int Id { get; }
        public bool IsForwardLink { get; }
        public WorkItemLinkTypeEnd OppositeEnd { get; internal set; }
        public override string ToString() => Name;
    }
    public class WorkItemLinkTypeCollection : ReadOnlyList<WorkItemLinkType>
    {
        public WorkItemLinkTypeCollection(IEnumerable<WorkItemLinkType> t) : base(t) { }
        public WorkItemLinkType this[string refName] => Items.FirstOrDefault(t => t.ReferenceName == refName) ?? throw new ArgumentException("TF237077: link type " + refName);
        public bool Contains(string refName) => Items.Any(t => t.ReferenceName == refName);
        public bool TryGetByName(string refName, out WorkItemLinkType t) { t = Items.FirstOrDefault(x => x.ReferenceName == refName); return t != null; }
        public WorkItemLinkTypeEndCollection LinkTypeEnds => new WorkItemLinkTypeEndCollection(Items.SelectMany(t => t.IsDirectional ? new[] { t.ForwardEnd, t.ReverseEnd } : new[] { t.ForwardEnd }));
    }
    public class WorkItemLinkTypeEndCollection : ReadOnlyList<WorkItemLinkTypeEnd>
    {
        public WorkItemLinkTypeEndCollection(IEnumerable<WorkItemLinkTypeEnd> e) : base(e) { }
        public WorkItemLinkTypeEnd this[string name] => Find(name) ?? throw new ArgumentException("TF237077: link type end " + name);
        public WorkItemLinkTypeEnd GetById(int id) => Items.FirstOrDefault(e => e.Id == id) ?? throw new ArgumentException("TF237077: link type end " + id);
        public bool Contains(string name) => Find(name) != null;
        public bool TryGetByName(string name, out WorkItemLinkTypeEnd e) { e = Find(name); return e != null; }
        public bool TryGetById(int id, out WorkItemLinkTypeEnd e) { e = Items.FirstOrDefault(x => x.Id == id); return e != null; }
        // A non-directional type's one end answers to its type's reference name too.
        WorkItemLinkTypeEnd Find(string n) => Items.FirstOrDefault(e => e.ImmutableName == n || e.Name == n) ?? Items.FirstOrDefault(e => e.LinkType.ReferenceName == n);
    }

    public class Attachment
    {
        public Attachment(string path) : this(path, null) { }
        public Attachment(string path, string comment) : this(File.ReadAllBytes(path), Path.GetFileName(path), comment) { }
        internal Attachment(byte[] content, string name, string comment) { Content = content; Name = name; Comment = comment; AttachedTimeUtc = DateTime.UtcNow; FileGuid = Guid.NewGuid().ToString(); }
        internal byte[] Content { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public int Id { get; internal set; }
        public string FileGuid { get; internal set; }
        public bool IsSaved { get; internal set; }
        public long Length => Content?.LongLength ?? 0;
        public string Extension => Path.GetExtension(Name);
        public DateTime AttachedTimeUtc { get; internal set; }
        public DateTime AttachedTime => AttachedTimeUtc.ToLocalTime();
        /// <summary>
        /// CreationTime and LastWriteTime, along with their UTC forms, only repeat the attach time
        /// here, unlike the library, where they carry the attached file's own creation and last
        /// write times.
        /// </summary>
        public DateTime CreationTime => AttachedTime;
        public DateTime LastWriteTime => AttachedTime;
        public DateTime CreationTimeUtc => AttachedTimeUtc;
        public DateTime LastWriteTimeUtc => AttachedTimeUtc;
        public Uri Uri { get; internal set; }
    }
    public class AttachmentCollection : IEnumerable<Attachment>
    {
        List<Attachment> list = new List<Attachment>(), saved = new List<Attachment>();
        internal AttachmentCollection(WorkItem w) { }
        internal bool Dirty => list.Count != saved.Count || list.Any(a => !a.IsSaved);
        internal void Set(IEnumerable<Attachment> a) { list = a.ToList(); saved = list.ToList(); }
        internal void Reset() => list = saved.ToList();
        internal IEnumerable<Attachment> Removed => saved.Where(a => !list.Contains(a));
        public int Count => list.Count;
        public Attachment this[int i] => list[i];
        public int Add(Attachment a) { list.Add(a); return list.Count - 1; }
        public void Remove(Attachment a) => list.Remove(a);
        public void RemoveAt(int i) => list.RemoveAt(i);
        public void Clear() => list.Clear();
        public bool Contains(Attachment a) => list.Contains(a);
        public int IndexOf(Attachment a) => list.IndexOf(a);
        public IEnumerator<Attachment> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }
}

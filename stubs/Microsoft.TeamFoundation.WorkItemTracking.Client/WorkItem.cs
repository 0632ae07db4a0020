// Stands in for Microsoft.TeamFoundation.WorkItemTracking.Client's WorkItem, its fields, revisions,
// links and attachments (TFS object model). A work item holds its field values by reference name; Save
// writes them to the host stand-in's store as a new revision.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public partial class WorkItem
    {
        internal Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal Dictionary<string, object> Saved = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal List<Dictionary<string, object>> RevisionValues = new List<Dictionary<string, object>>();

        public WorkItem(WorkItemType type)
        {
            Type = type; Store = type.Store;
            Values[CoreFieldReferenceNames.WorkItemType] = type.Name;
            Values[CoreFieldReferenceNames.TeamProject] = type.Project.Name;
            Values[CoreFieldReferenceNames.AreaPath] = type.Project.Name;
            Values[CoreFieldReferenceNames.IterationPath] = type.Project.Name;
            Values[CoreFieldReferenceNames.State] = Store.Backend.InitialState(type.Project.Name, type.Name);
            Links = new LinkCollection(this); Attachments = new AttachmentCollection(this);
        }
        internal WorkItem(WorkItemStore store, WorkItemType type)
        {
            Store = store; Type = type; Links = new LinkCollection(this); Attachments = new AttachmentCollection(this);
        }

        public WorkItemStore Store { get; }
        public WorkItemType Type { get; private set; }
        public Project Project => Type.Project;
        public object this[string field]
        {
            get => Values.TryGetValue(field, out var v) ? v : Values.TryGetValue(RefName(field), out v) ? v : Unset(field);
            // As on the host, a read-only or computed field (Id, Rev, the created and changed stamps) can't be set.
            set
            {
                var fd = Type?.FieldDefinitions.TryGetByName(field);
                if (fd != null && !fd.IsEditable) throw new ValidationException("The field '" + fd.Name + "' is read-only and can't be changed.");
                Values[fd?.ReferenceName ?? field] = value;
            }
        }
        public object this[CoreField field] { get => this[CoreRef(field)]; set => this[CoreRef(field)] = value; }
        internal string RefName(string f) => Type?.FieldDefinitions.TryGetByName(f)?.ReferenceName ?? f;
        /// <summary>What a field that was never set answers: an empty string for a text field of the type, else null.</summary>
        internal object Unset(string f)
        {
            var t = Type?.FieldDefinitions.TryGetByName(f)?.FieldType;
            return t == FieldType.String || t == FieldType.PlainText || t == FieldType.Html || t == FieldType.TreePath || t == FieldType.History ? "" : null;
        }
        /// <summary>Whether a value differs from the saved one (a field never saved is unchanged while it answers its unset value).</summary>
        internal bool IsChanged(string field, object value) => Saved.TryGetValue(field, out var o) ? !Equals(o, value) : value != null && !Equals(value, Unset(field));
        internal static string CoreRef(CoreField f) => f switch
        {
            CoreField.Id => CoreFieldReferenceNames.Id, CoreField.Title => CoreFieldReferenceNames.Title, CoreField.State => CoreFieldReferenceNames.State,
            CoreField.ChangedDate => CoreFieldReferenceNames.ChangedDate, CoreField.ChangedBy => CoreFieldReferenceNames.ChangedBy, CoreField.History => CoreFieldReferenceNames.History,
            CoreField.AreaPath => CoreFieldReferenceNames.AreaPath, CoreField.IterationPath => CoreFieldReferenceNames.IterationPath, CoreField.Description => CoreFieldReferenceNames.Description,
            _ => CoreFieldReferenceNames.WorkItemType
        };
        T Get<T>(string f) { var v = this[f]; return v == null ? default(T) : v is T t ? t : (T)Convert.ChangeType(v, typeof(T)); }

        public int Id => Get<int>(CoreFieldReferenceNames.Id);
        /// <summary>A saved item's id; a new item's own negative number until it is saved.</summary>
        public int TemporaryId => IsNew ? tempId : Id;
        readonly int tempId = System.Threading.Interlocked.Decrement(ref lastTempId);
        static int lastTempId;
        public int Rev => Get<int>(CoreFieldReferenceNames.Rev);
        public int Revision => Rev;
        public string Title { get => Get<string>(CoreFieldReferenceNames.Title); set => this[CoreFieldReferenceNames.Title] = value; }
        public string State { get => Get<string>(CoreFieldReferenceNames.State); set => this[CoreFieldReferenceNames.State] = value; }
        public string Reason { get => Get<string>(CoreFieldReferenceNames.Reason); set => this[CoreFieldReferenceNames.Reason] = value; }
        public string Description { get => Get<string>(CoreFieldReferenceNames.Description); set => this[CoreFieldReferenceNames.Description] = value; }
        public string History { get => Get<string>(CoreFieldReferenceNames.History); set => this[CoreFieldReferenceNames.History] = value; }
        public string AreaPath { get => Get<string>(CoreFieldReferenceNames.AreaPath); set => this[CoreFieldReferenceNames.AreaPath] = value; }
        public string IterationPath { get => Get<string>(CoreFieldReferenceNames.IterationPath); set => this[CoreFieldReferenceNames.IterationPath] = value; }
        public string Tags { get => Get<string>(CoreFieldReferenceNames.Tags); set => this[CoreFieldReferenceNames.Tags] = value; }
        /// <summary>
        /// Assigning AreaId or IterationId does nothing in this stub, since both setters ignore the
        /// value. In the TFS object model, setting either one moves the item to that node, so code
        /// that relies on it here must set AreaPath or IterationPath instead.
        /// </summary>
        public int AreaId { get => Store.Backend.NodeId(Project, AreaPath, "Area"); set { } }
        public int IterationId { get => Store.Backend.NodeId(Project, IterationPath, "Iteration"); set { } }
        public string ChangedBy => Get<string>(CoreFieldReferenceNames.ChangedBy);
        public string CreatedBy => Get<string>(CoreFieldReferenceNames.CreatedBy);
        public DateTime ChangedDate => Get<DateTime>(CoreFieldReferenceNames.ChangedDate);
        public DateTime CreatedDate => Get<DateTime>(CoreFieldReferenceNames.CreatedDate);
        public DateTime RevisedDate => Get<DateTime?>(CoreFieldReferenceNames.RevisedDate) ?? new DateTime(9999, 1, 1);
        public DateTime AuthorizedDate => ChangedDate;
        public Uri Uri => new Uri("vstfs:///WorkItemTracking/WorkItem/" + Id);
        public string NodeName => Type?.Name;

        public FieldCollection Fields => new FieldCollection(this);
        public LinkCollection Links { get; }
        public AttachmentCollection Attachments { get; }
        public WorkItemLinkCollection WorkItemLinks => new WorkItemLinkCollection(Links.OfType<RelatedLink>().Select(l => new WorkItemLink(this, l)));
        public WorkItemLinkCollection WorkItemLinkHistory => new WorkItemLinkCollection(Store.Backend.LinkHistory(this).Select(l => new WorkItemLink(this, l)));
        public RevisionCollection Revisions => new RevisionCollection(RevisionValues.Select((v, i) => new Revision(this, i, v)));
        public int RelatedLinkCount => Links.OfType<RelatedLink>().Count();
        public int HyperLinkCount => Links.OfType<Hyperlink>().Count();
        public int ExternalLinkCount => Links.OfType<ExternalLink>().Count();
        public int AttachedFileCount => Attachments.Count;

        public bool IsNew => Id <= 0;
        public bool IsDirty => IsNew || Values.Any(kv => IsChanged(kv.Key, kv.Value)) || Links.Dirty || Attachments.Dirty;
        public bool IsOpen { get; private set; }
        public bool IsPartialOpen { get; private set; }
        public bool IsReadOnlyOpen => false;
        public bool IsReadOnly => false;
        public bool IsAccessDenied { get; internal set; }
        public bool IsValid() => Validate().Count == 0;

        /// <summary>
        /// Open and PartialOpen only set their flags in this stub and load nothing from the store.
        /// In the TFS object model they open the item and bring in its full or partial data.
        /// </summary>
        public void Open() { IsOpen = true; }
        public void PartialOpen() { IsPartialOpen = true; }
        public void Close() { IsOpen = IsPartialOpen = false; }
        public void Reset() { Values = new Dictionary<string, object>(Saved, StringComparer.OrdinalIgnoreCase); Links.Reset(); Attachments.Reset(); }
        public void SyncToLatest() { var w = Store.Backend.Load(Store, Id, null); if (w != null) CopyFrom(w); }
        internal void CopyFrom(WorkItem w)
        {
            Type = w.Type; Values = w.Values; Saved = w.Saved; RevisionValues = w.RevisionValues;
            Links.Set(w.Links.Cast<Link>(), this); Attachments.Set(w.Attachments.Cast<Attachment>());
        }

        /// <summary>Fields whose value breaks a rule: required ones left empty and values outside the allowed list.</summary>
        public ArrayList Validate()
        {
            var bad = new ArrayList();
            foreach (Field f in Fields)
                if (f.Status != FieldStatus.Valid) bad.Add(f);
            return bad;
        }
        public void Save() => Save(SaveFlags.None);
        public void Save(SaveFlags flags)
        {
            var bad = Validate();
            if (bad.Count > 0) throw new ValidationException("TF20012: Field '" + ((Field)bad[0]).Name + "' contains a value that is not in the list of supported values or is empty.");
            Store.Backend.Save(this);
        }
        public WorkItem Copy() => Copy(Type, WorkItemCopyFlags.None);
        public WorkItem Copy(WorkItemType type) => Copy(type, WorkItemCopyFlags.None);
        public WorkItem Copy(WorkItemType type, WorkItemCopyFlags flags)
        {
            var w = new WorkItem(type);
            foreach (var kv in Values)
                if (!kv.Key.StartsWith("System.") || kv.Key == CoreFieldReferenceNames.Title || kv.Key == CoreFieldReferenceNames.Description || kv.Key == CoreFieldReferenceNames.AreaPath || kv.Key == CoreFieldReferenceNames.IterationPath)
                    if (type.FieldDefinitions.Contains(kv.Key)) w.Values[kv.Key] = kv.Value;
            if ((flags & WorkItemCopyFlags.CopyLinks) != 0) foreach (Link l in Links) w.Links.Add(l.Clone());
            w.Links.Add(new RelatedLink(Store.WorkItemLinkTypes.LinkTypeEnds["System.LinkTypes.Related"], Id));
            if ((flags & WorkItemCopyFlags.CopyFiles) != 0) foreach (Attachment a in Attachments) w.Attachments.Add(new Attachment(a.Content, a.Name, a.Comment));
            return w;
        }
        public string GetNextState(string action) => Store.Backend.NextState(this, action);
        public override string ToString() => Type?.Name + " " + Id;
    }

    public enum FieldStatus { Valid, InvalidEmpty, InvalidListValue, InvalidType }
    public class Field
    {
        internal Field(WorkItem wi, FieldDefinition fd) { WorkItem = wi; FieldDefinition = fd; }
        public WorkItem WorkItem { get; }
        public FieldDefinition FieldDefinition { get; }
        public string Name => FieldDefinition.Name;
        public string ReferenceName => FieldDefinition.ReferenceName;
        public int Id => FieldDefinition.Id;
        public object Value { get => WorkItem[ReferenceName]; set => WorkItem[ReferenceName] = value; }
        public object OriginalValue => WorkItem.Saved.TryGetValue(ReferenceName, out var v) ? v : WorkItem.Unset(ReferenceName);
        public bool IsChangedByUser => WorkItem.IsChanged(ReferenceName, Value);
        public bool IsDirty => IsChangedByUser;
        public bool IsEditable => FieldDefinition.IsEditable;
        public bool IsRequired => WorkItem.Store.Backend.IsRequired(WorkItem, ReferenceName);
        public bool IsComputed => FieldDefinition.IsComputed;
        public bool IsLimitedToAllowedValues => AllowedValues.Count > 0 && FieldDefinition.FieldType == FieldType.String;
        public AllowedValuesCollection AllowedValues => FieldDefinition.AllowedValues;
        public bool IsValid => Status == FieldStatus.Valid;
        public bool HasAllowedValuesList => AllowedValues.Count > 0;
        /// <summary>
        /// HasPatternMatch is always false in this stub, even where the TFS object model would
        /// report a MATCH rule on the field.
        /// </summary>
        public bool HasPatternMatch => false;
        public FieldStatus Status
        {
            get
            {
                var v = Value;
                // Status here only ever gives Valid, InvalidEmpty or InvalidListValue, and checks
                // allowed values only for a changed string field. It never checks a value's type,
                // so a value of the wrong type passes Validate and Save in this stub where the TFS
                // object model would reject it.
                if (IsRequired && (v == null || v as string == "")) return FieldStatus.InvalidEmpty;
                if (IsChangedByUser && IsLimitedToAllowedValues && v is string s && s != "" && !AllowedValues.Contains(s)) return FieldStatus.InvalidListValue;
                return FieldStatus.Valid;
            }
        }
    }
    public class FieldCollection : IEnumerable<Field>
    {
        readonly WorkItem wi; readonly List<Field> list;
        internal FieldCollection(WorkItem w) { wi = w; list = w.Type.FieldDefinitions.Select(fd => new Field(w, fd)).ToList(); }
        public int Count => list.Count;
        public Field this[int i] => list[i];
        public Field this[string name] => list.FirstOrDefault(f => string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new FieldDefinitionNotExistException("TF26026: " + name);
        public Field this[CoreField f] => this[WorkItem.CoreRef(f)];
        public bool Contains(string name) => list.Any(f => string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        public Field GetById(int id) => list.FirstOrDefault(x => x.Id == id) ?? throw new FieldDefinitionNotExistException("TF26026: field " + id);
        public Field TryGetById(int id) => list.FirstOrDefault(x => x.Id == id);
        public bool Contains(int id) => list.Any(x => x.Id == id);
        public int IndexOf(Field f) => list.IndexOf(f);
        public IEnumerator<Field> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>One past state of a work item: its field values then, and the links it had.</summary>
    public class Revision
    {
        readonly Dictionary<string, object> values;
        internal Revision(WorkItem wi, int index, Dictionary<string, object> v) { WorkItem = wi; Index = index; values = v; }
        public WorkItem WorkItem { get; }
        public int Index { get; }
        public object this[string f] => values.TryGetValue(f, out var v) ? v : values.TryGetValue(WorkItem.RefName(f), out v) ? v : null;
        public FieldCollection Fields { get { var w = AsWorkItem(); return w.Fields; } }
        public LinkCollection Links => AsWorkItem().Links;
        public AttachmentCollection Attachments => AsWorkItem().Attachments;
        public string GetTagLine() => this[CoreFieldReferenceNames.ChangedBy] + " " + this[CoreFieldReferenceNames.ChangedDate];
        internal WorkItem AsWorkItem()
        {
            var w = new WorkItem(WorkItem.Store, WorkItem.Type) { Values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase) };
            w.Saved = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase); w.RevisionValues = WorkItem.RevisionValues.Take(Index + 1).ToList();
            var at = (DateTime?)this[CoreFieldReferenceNames.ChangedDate];
            w.Links.Set(WorkItem.Links.Cast<Link>().Where(l => l.AddedDate <= at && l.RemovedDate > at), w);
            w.Attachments.Set(WorkItem.Attachments.Cast<Attachment>().Where(a => a.AttachedTimeUtc <= at.Value.ToUniversalTime()));
            return w;
        }
    }
    public class RevisionCollection : ReadOnlyList<Revision> { public RevisionCollection(IEnumerable<Revision> r) : base(r) { } }
}

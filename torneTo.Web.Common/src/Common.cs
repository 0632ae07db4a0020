/*
 * Defines data contracts that the web layer exchanges, carried by DataContractSerializer, by
 * Json.NET and in one case by the MongoDB driver. They are grouped by area: template trees, test
 * plans and runs, work item updates and layout, teams, link modules, and smart document files with
 * their versions. Almost every member is an auto-property with no behavior. The few computed
 * members derive their value from sibling properties and keep empty setters, so anything
 * deserialized into them is dropped and recomputed on read. Collection types subclass List<T> only
 * to give the list its own contract name, and no type here holds shared state or needs a call
 * order.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Base node of a template tree sent to the client. The two KnownType attributes let the
    /// serializer accept instances of those derived types wherever this base type is declared. No
    /// Namespace is set, so the contract takes the default namespace built from the CLR namespace
    /// rather than the empty one most contracts below use. Several properties are virtual so
    /// derived node types can override the fixed values returned here.
    /// </summary>
    [DataContract(Name = "TemplateItemToScItemDTO")]
    [KnownType(typeof(TemplateFolderToScFolderItemDTO))]
    [KnownType(typeof(TemplateFileToScFileItemDTO))]
    [Serializable]
    public class TemplateItemToScItemDTO
    {
        /// <summary>
        /// Display name; the text property reads it back, so both members always travel with the
        /// same value.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// scendo field
        /// item.Name
        /// </summary>
        [DataMember(Name = "text")]
        public virtual string text { get { return Name; } set { } } //ok

        /// <summary>
        /// Path of the item relative to the server root, with '/' as separator; it also feeds id
        /// and ParentFolderPath, so changing it changes both.
        /// </summary>
        [DataMember(Name = "RelServerPath")]
        public string RelServerPath { get; set; }

        /// <summary>
        /// Scendo field: item.RelServerPath
        /// </summary>
        [DataMember(Name = "id")]
        public virtual string id { get { return RelServerPath; } set { } } //ok

        /// <summary>
        /// scendo field: !(item.Children == null || item.Children.Length == 0)
        /// a)SmartDocsProject file: smartdocsproject file cannot have childnodes.hence it is null
        /// b)TemplateFolderToScFolderItemDTO folder: which contains either template or folder of template. Hence
        /// we must show it False at initial stage but upon expand calls getChildtree and evaluate this property as true
        /// c) TemplateFileToScFileItemDTO file: It is file of MS_Word or XML format. It cannot have childnodes.Hence we set it
        /// to false by default
        /// </summary>
        public virtual bool hasChildren { get { return false; } set { } } //ok

        /// <summary>
        /// Fixed at false here, and the setter discards input: DataContractSerializer needs a
        /// setter on a property marked as a DataMember, which is why these empty setters exist. A
        /// derived node type has to override it to report a folder.
        /// </summary>
        [DataMember(Name = "IsFolder")]
        public virtual bool IsFolder { get { return false; } set { } } //ok

        /// <summary>
        /// Empty here, so a base node carries no icon unless a derived type overrides this.
        /// </summary>
        [DataMember(Name = "imageUrl")]
        public virtual string imageUrl { get { return string.Empty; } set { } } //ok

        /// <summary>
        /// Derived from RelServerPath on each read and never stored; the empty setter only
        /// satisfies the serializer, and any incoming value is ignored.
        /// </summary>
        [DataMember(Name = "ParentFolderPath")]
        public string ParentFolderPath
        {
            get
            {
                string path = this.RelServerPath;
                // Traced: 'Templates/Sub/a.docx' cuts at the last slash to 'Templates/Sub', and
                // 'a.docx' has no slash so it becomes '/'. A null or empty path skips this block
                // and is turned into '/' below.
                if (!string.IsNullOrEmpty(path))
                {
                    //retrieve string before last occurance in case of file
                    if (path.Contains("/")) { path = path.Substring(0, path.LastIndexOf('/')); }
                    else { path = "/"; }
                }
                // Catches a slash at index zero: '/a.docx' cuts to an empty string, which becomes
                // '/' here, so the result is never null or empty.
                if (string.IsNullOrEmpty(path)) { path = "/"; }
                return path;
            }
            set { }
        } //ok


        [DataMember(Name = "isMetaTemplate")]
        public bool IsMetaTemplate { get; set; } //ok

        [DataMember(Name = "isRecycleTemplate")]
        public bool IsRecycleTemplate { get; set; } //ok

        [DataMember(Name = "isDeleted")]
        public bool IsDeleted { get; set; } //ok

        [DataMember(Name = "ModifiedBy")]
        public string ModifiedBy { get; set; } //ok

        [DataMember(Name = "ModifiedByName")]
        public string ModifiedByName { get; set; } //ok

        [DataMember(Name = "ModifiedDate")]
        public string ModifiedDate { get; set; } //ok

        [DataMember(Name = "ModifiedUserImageUrl")]
        public string ModifiedUserImageUrl { get; set; } //ok

        [DataMember(Name = "IsContextMenuEnable")]
        public bool IsContextMenuEnable { get; set; }

        [DataMember(Name = "RestoreRelServerPath")]
        public string RestoreRelServerPath { get; set; } //ok
    }

    #region Operations
    /// <summary>
    /// Input for copying a test plan: the source plan id, the suites to copy, and the name, area
    /// path and iteration for the new plan. A DataMember without Name uses the property name on the
    /// wire, and the empty Namespace leaves elements unqualified. Boolean options stay false when
    /// the payload omits them.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CopyTestPlanParam", Namespace = "")]
    public class CopyTestPlanParam
    {
        [DataMember]
        public int SourceTestPlanId { get; set; }

        /// <summary>
        /// Null when the payload omits it; nothing in this type checks it against CopyAllSuites.
        /// </summary>
        [DataMember]
        public List<int> SuiteIds { get; set; }

        [DataMember]
        public string TestPlanName { get; set; }

        [DataMember]
        public string AreaPath { get; set; }

        [DataMember]
        public string Iteration { get; set; }

        [DataMember]
        public bool CopyAllSuites { get; set; }

        [DataMember]
        public bool CopyAncestorHierarchy { get; set; }

        [DataMember]
        public bool CloneRequirements { get; set; }

        [DataMember]
        public bool DeepClone { get; set; }
    }
    #endregion

    #region TestConfig
    /// <summary>
    /// A test configuration as exchanged with the client; State is the TestConfigState enum, which
    /// DataContractSerializer writes by member name.
    /// </summary>
    [Serializable]
    [DataContract(Name = "TestConfigModel", Namespace = "")]
    public class TestConfigModel
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public TestConfigState State { get; set; }

        /// <summary>
        /// A list of pairs rather than a dictionary, so key order is kept and nothing stops a key
        /// from repeating.
        /// </summary>
        [DataMember]
        public List<KeyValuePair<string, string>> Values { get; set; }
    }

    #endregion

    /// <summary>
    /// Adds no members to List&lt;T&gt;; it exists only so the list serializes under its own
    /// collection contract name.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "TestRunInputParaCollection", Namespace = "")]
    public class TestRunInputParaCollection : List<TestRunInputParameter>
    { }

    /// <summary>
    /// Query filter for test runs. The nullable members let a payload leave a filter out entirely,
    /// which stays distinguishable from an explicit false or zero. MinDate and MaxDate are plain
    /// strings, so no date parsing happens during deserialization.
    /// </summary>
    [Serializable]
    [DataContract(Name = "TestRunInputParameter", Namespace = "")]
    public class TestRunInputParameter
    {
        [DataMember]
        public string OrganizationUrl { get; set; }

        [DataMember]
        public int? Count { get; set; }

        [DataMember]
        public string MinDate { get; set; }

        [DataMember]
        public string MaxDate { get; set; }

        [DataMember]
        public bool? IsAutomated { get; set; }

        [DataMember]
        public bool? LastRunReport { get; set; }

        [DataMember]
        public string RunState { get; set; }

        [DataMember]
        public bool? IsMrTestApiWiQueryType { get; set; }
    }

    /// <summary>
    /// One revision entry of a work item: its revision number, who revised it, and the revision
    /// date both as a DateTime and as a preformatted string. Nothing here keeps those two date
    /// members in step.
    /// </summary>
    [Serializable]
    [DataContract(Name = "UpdateInfo ", Namespace = "")]
    public class UpdateInfo
    {
        public UpdateInfo() { }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int WorkItemId { get; set; }

        [DataMember]
        public int Rev { get; set; }

        [DataMember]
        public string RevisedBy { get; set; }

        [DataMember]
        public DateTime RevisedDate { get; set; }

        [DataMember]
        public string FormatedRevisedDate { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "UpdateInfoCollection ", Namespace = "")]
    public class UpdateInfoCollection : List<UpdateInfo>
    {
        public UpdateInfoCollection() { }

        /// <summary>
        /// Copies the given entries into the new list, so later changes to the source sequence are
        /// not reflected; a null sequence makes the List&lt;T&gt; constructor throw.
        /// </summary>
        public UpdateInfoCollection(IEnumerable<UpdateInfo> collection) : base(collection) { }
    }

    /// <summary>
    /// One instance describes a single work item update: the work item id, the update id, and the
    /// link entries tied to that update.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WorkItemUpdateIdCollection", Namespace = "")]
    public class WorkItemUpdateIdCollection
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "workItemUpdateId")]
        public int WorkItemUpdateId { get; set; }

        [DataMember(Name = "workItemUpdateIdLinkCollection")]
        public List<WorkItemUpdateIdLinkCollection> WorkItemUpdateIdLinkCollection { get; set; }
    }

    /// <summary>
    /// One link entry of an update: the linked work item id, the link type, who changed it and
    /// when, and an optional comment.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WorkItemUpdateIdLinkCollection", Namespace = "")]
    public class WorkItemUpdateIdLinkCollection
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "linkType")]
        public string LinkType { get; set; }

        [DataMember(Name = "linkTypeRevisedDate")]
        public DateTime LinkTypeRevisedDate { get; set; }

        [DataMember(Name = "linkTypeRevisedByDisplayName")]
        public string LinkTypeRevisedByDisplayName { get; set; }

        [DataMember(Name = "linkTypeRevisedById")]
        public string LinkTypeRevisedById { get; set; }

        [DataMember(Name = "comment")]
        public string Comment { get; set; }
    }

    /// <summary>
    /// Orders VirtualWorkItem instances by their string Id using culture-sensitive comparison, so
    /// ids sort as text rather than as numbers: '10' comes before '9'.
    /// </summary>
    public class ComparerVirtualWorkItems : System.Collections.Generic.IComparer<VirtualWorkItem>
    {
        public int Compare(VirtualWorkItem x, VirtualWorkItem y)
        {
            // If either argument is null the result is -1, which puts x first whichever side is
            // null; two nulls also give -1.
            if (x == null || y == null)
                return -1;
            // A non-null item whose Id is null sorts before any item with a string Id, since
            // string.Compare orders null first.
            return string.Compare(x.Id, y.Id, StringComparison.CurrentCulture);
        }
    }

    /// <summary>
    /// A titled group of work item fields; groups sit inside WorkItemPageInfo pages, and pages
    /// inside WorkItemLayoutInfo, forming a page, group, properties tree.
    /// </summary>
    [Serializable]
    [DataContract(Name = "workItemFieldsGroupInfo")]
    public class WorkItemFieldsGroupInfo
    {
        [DataMember(Name = "Title")]
        public string Title { get; set; }

        [DataMember(Name = "Properties")]
        public WorkItemPropertiesCollection Properties { get; set; }
    }

    /// <summary>
    /// Layout of one work item type for rendering: an icon, a type color, a color per state, and
    /// the ordered pages of field groups.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WorkItemLayoutInfo")]
    public class WorkItemLayoutInfo
    {
        [DataMember(Name = "IconUrl")]
        public string IconUrl { get; set; }

        [DataMember(Name = "WorkItemTypeColor")]
        public string WorkItemTypeColor { get; set; }

        /// <summary>
        /// A list rather than a dictionary, so nothing here stops a state name from appearing
        /// twice.
        /// </summary>
        [DataMember(Name = "StateColors")]
        public List<WorkItemStatesColorInfo> StateColors { get; set; }

        [DataMember(Name = "Pages")]
        public List<WorkItemPageInfo> Pages { get; set; }
    }

    [Serializable]
    [DataContract(Name = "workItemPageInfo")]
    public class WorkItemPageInfo
    {
        [DataMember(Name = "Title")]
        public string Title { get; set; }

        [DataMember(Name = "FieldGroups")]
        public List<WorkItemFieldsGroupInfo> FieldGroups { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WorkItemStatesColorInfo")]
    public class WorkItemStatesColorInfo
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Color")]
        public string Color { get; set; }
    }

    /// <summary>
    /// tfs teams
    /// </summary>
    [Serializable]
    [DataContract(Name = "tfsTeam")]
    public class TfsTeam
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "membersCount")]
        public int MembersCount { get; set; }

        /// <summary>
        /// Both ids are Guids, which the data contract serializer writes in standard string form.
        /// </summary>
        [DataMember(Name = "collectionId")]
        public System.Guid CollectionId { get; set; }

        [DataMember(Name = "projectUri")]
        public string ProjectUri { get; set; }

        [DataMember(Name = "teamId")]
        public System.Guid TeamId { get; set; }

        [DataMember(Name = "isDefaultTeam")]
        public bool IsDefaultTeam { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "tfsTeamCollection", Namespace = "")]
    public class TfsTeamCollection : List<TfsTeam>
    { }

    /// <summary>
    /// Pairs an element type name with the state names listed for it; ServerElementStatesCollection
    /// carries several such pairs.
    /// </summary>
    [Serializable]
    [DataContract(Name = "serverElementStates")]
    public class ServerElementStates
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "states")]
        public List<string> States { get; set; }
    }

    /// <summary>
    /// The ServerElement states
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "serverElementStatesCollection", Namespace = "")]
    public class ServerElementStatesCollection : List<ServerElementStates>
    { }

    #region Link Module
    /// <summary>
    /// One key and value pair of link metadata; ModuleInfo groups lists of these under string keys.
    /// </summary>
    [Serializable]
    [DataContract(Name = "linkmetainfo", Namespace = "")]
    public class LinkMetaInfo
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    [Serializable]
    [DataContract(Name = "linkmodules", Namespace = "")]
    public class LinkModules
    {
        [DataMember(Name = "modulelist")]
        public List<ModuleInfo> ModuleList { get; set; }
    }

    [Serializable]
    [DataContract(Name = "moduleinfo", Namespace = "")]
    public class ModuleInfo
    {
        [DataMember(Name = "modulename")]
        public string ModuleName { get; set; }

        /// <summary>
        /// Keys are unique, so each key maps to exactly one list of LinkMetaInfo entries;
        /// DataContractSerializer writes the dictionary as a sequence of key and value entries.
        /// </summary>
        [DataMember(Name = "linkinfo")]
        public Dictionary<string, List<LinkMetaInfo>> LinkInfo { get; set; }
    }

    /// <summary>
    /// One field to show for a smart document: name, label, reference name, type and value, all
    /// kept as strings with no parsing here.
    /// </summary>
    [Serializable]
    [KnownType(typeof(SmartDocDisplayProps))]
    [DataContract(Name = "SmartDocDisplayProps", Namespace = "")]
    public class SmartDocDisplayProps //ok
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "label")]
        public string Label { get; set; }

        [DataMember(Name = "referenceName")]
        public string ReferenceName { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Filter for linked work items; each list narrows by link type, by work item type, or names
    /// the fields to return, and a null list is simply absent from the payload.
    /// </summary>
    [Serializable]
    [DataContract(Name = "linkedWorkItemsFilter", Namespace = "")]
    public class LinkedWorkItemsFilter
    {
        [DataMember(Name = "linkTypes")]
        public List<string> LinkTypes { get; set; }

        [DataMember(Name = "workItemTypes")]
        public List<string> WorkItemTypes { get; set; }

        [DataMember(Name = "fieldsName")]
        public List<string> FieldsName { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "smartDocDisplayPropsCollection", Namespace = "")]
    public class SmartDocDisplayPropsCollection : List<SmartDocDisplayProps>
    { }
    #endregion Smartdoc Properties


    #region SmartDocs
    /// <summary>
    /// Request to export a smart document: output type, name, the sections and CSS rules to render,
    /// template, property strings, and where to save. IsSaveInDMS, RepoFolderPath and IsOverWrite
    /// describe one save option, but nothing here checks them against each other.
    /// </summary>
    [Serializable]
    [DataContract(Name = "smartDocExportFileInfo", Namespace = "")]
    public class SmartDocExportFileInfo
    {
        [DataMember(Name = "showId")]
        public bool ShowId { get; set; }

        [DataMember(Name = "docType")]
        public ExportFiletOutputType DocType { get; set; }

        [DataMember(Name = "docName")]
        public string DocName { get; set; }

        [DataMember(Name = "smartDocsSectionCollection")]
        public SmartDocsSectionCollection SmartDocsSectionCollection { get; set; }

        [DataMember(Name = "cssClassRulesCollection")]
        public CssClassRulesCollection CssClassRulesCollection { get; set; }

        [DataMember(Name = "TemplateName")]
        public string TemplateName { get; set; }

        [DataMember(Name = "TemplatePath")]
        public string TemplatePath { get; set; }

        /// <summary>
        /// Document and system properties arrive as single strings rather than objects, so their
        /// inner format is left to whoever reads them.
        /// </summary>
        [DataMember(Name = "documentProperties")]
        public string DocumentProperties { get; set; }

        [DataMember(Name = "systemProperties")]
        public string SystemProperties { get; set; }

        [DataMember(Name = "relServerPath")]
        public string RelServerPath { get; set; }

        [DataMember(Name = "isCompareWithOtherVersion")]
        public bool IsCompareWithOtherVersion { get; set; }

        [DataMember(Name = "IsSaveInDMS")]
        public bool IsSaveInDMS { get; set; }

        [DataMember(Name = "RepoFolderPath")]
        public string RepoFolderPath { get; set; }

        [DataMember(Name = "IsOverWrite")]
        public bool IsOverWrite { get; set; }
    }

    /// <summary>
    /// Stored and transferred form of a smart document. It is the one type here that mixes MongoDB
    /// attributes with data contract attributes, so the MongoDB driver and the web serializers see
    /// different sets of members.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SmartDocsFile ", Namespace = "")]
    public class SmartDocsFile //ok
    {
        [DataMember(Name = "documentGuid")]
        public string DocumentGuid { get; set; }

        /// <summary>
        /// BsonIgnore keeps the metadata tree out of what the MongoDB driver writes and reads,
        /// while data contract serialization still carries it to and from the client.
        /// </summary>
        [BsonIgnore]
        [DataMember(Name = "smartdocsmetainfo")]
        public SmartDocsMetaInfo SmartDocsMetaInfo { get; set; }

        /// <summary>
        /// we have added this propery because angular js controller face issues in  bonding
        /// progrmatically for same field with tree element while we change the flag true and false.
        /// Thereffore just created parrellel field for te sake of angular js's unexpected behavior. smartdocmetainfo will be binded
        /// to tree and smartdocsmetainfoflatlist will be binded to grid.
        /// </summary>smartdocsmetainfoflatlist
        [JsonIgnore]
        [DataMember(Name = "smartdocsmetainfoflatlist")]
        public List<SmartDocsMetaInfo> SmartDocsMetaInfoFlatList
        {
            // Rebuilt on every read: a new list is filled by the recursive helper from the current
            // SmartDocsMetaInfo tree, so each read walks the whole tree and edits to the returned
            // list never reach the tree.
            get
            {
                List<SmartDocsMetaInfo> smartDocsMetaInfoCollection = new List<SmartDocsMetaInfo>();
                // The list goes by ref to the helper, which adds entries to it while walking the
                // tree.
                CommonUtility.GetSmartDocsMetaInfoCollectionRecursively(this.SmartDocsMetaInfo, ref smartDocsMetaInfoCollection);
                return smartDocsMetaInfoCollection;
            }
            // Empty so the serializer can treat the property as read-write; values sent by the
            // client are discarded.
            set
            { }
        }//ok

        [DataMember(Name = "template")]
        public SmartDocsTemplate Template { get; set; }

        [DataMember(Name = "linkmodule")]
        public LinkModules LinkModules { get; set; }

        [DataMember(Name = "saveastemplatedata")]
        public SmartDocsSaveAsTemplate SaveAsTemplateData { get; set; }


        /// <summary>
        /// Wraps the version list together with a file name, unlike SmartDocsFileBackward, which
        /// holds the list directly.
        /// </summary>
        [DataMember(Name = "documentversions")]
        public FileVersion FileVersions { get; set; }

        [DataMember(Name = "fileContainsUniqueId")]
        public bool FileContainsUniqueId { get; set; } //ok

        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; } //ok
    }

    /// <summary>
    /// Uses the same wire names as SmartDocsFile for its members, but saveastemplatedata holds a
    /// SmartDocsSection directly and documentversions a bare FileVersionCollection, so payloads in
    /// that shape can be read through this type. It has no documentGuid, flat list, unique id flag
    /// or area path.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SmartDocsFileBackward", Namespace = "")]
    public class SmartDocsFileBackward
    {
        [DataMember(Name = "smartdocsmetainfo")]
        public SmartDocsMetaInfo SmartDocsMetaInfo { get; set; }

        [DataMember(Name = "template")]
        public SmartDocsTemplate Template { get; set; }

        [DataMember(Name = "linkmodule")]
        public LinkModules LinkModules { get; set; }

        [DataMember(Name = "saveastemplatedata")]
        public SmartDocsSection SaveAsTemplateData { get; set; }


        [DataMember(Name = "documentversions")]
        public FileVersionCollection FileVersions { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "fileversioncollection", Namespace = "")]
    public class FileVersionCollection : List<VersionMeta>
    { }

    [Serializable]
    [DataContract(Name = "fileversion", Namespace = "")]
    public class FileVersion
    {
        [DataMember(Name = "versions")]
        public FileVersionCollection Versions { get; set; }

        [DataMember(Name = "filename")]
        public string FileName { get; set; }
    }

    /// <summary>
    /// Metadata for one saved version of a document; the creation dates are kept as strings, and
    /// the deleted flag lets a version be marked deleted while it stays in its collection.
    /// </summary>
    [Serializable]
    [DataContract(Name = "versionmeta", Namespace = "")]
    public class VersionMeta
    {
        [DataMember(Name = "versionnumber")]
        public int VersionNumber { get; set; }

        /// <summary>
        /// The wire name 'id' differs from the property name VersionId.
        /// </summary>
        [DataMember(Name = "id")]
        public string VersionId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "comments")]
        public string Comments { get; set; }

        [DataMember(Name = "createdby")]
        public string CreatedBy { get; set; }

        [DataMember(Name = "createddate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "createddatetime")]
        public string CreatedDateTime { get; set; }

        [DataMember(Name = "isdeleted")]
        public bool IsDeleted { get; set; }

        [DataMember(Name = "linkcomponentdata")]
        public string LinkComponentData { get; set; }

        [DataMember(Name = "configureParameterField")]
        public ConfigureParameterField ConfigureParameterField { get; set; }

        [DataMember(Name = "status")]
        [Description("This property is used to set Review Status Icons on behalf of its Approvers responses")]
        public string Status { get; set; }

        /// <summary>
        /// We need to save template at the time of version saving.We need template values as they are at the time of saving.
        /// this is a cutomer demand and his demand says it must not act like a templated folder. Hence we have to maintain template
        /// content separately for versionmeta
        /// </summary>
        [DataMember(Name = "template")]
        [Description("This property is used to save template copy against version")]
        public SmartDocsTemplate Template { get; set; }
    }

    /// <summary>
    /// Request to create a version of the file at FilePath under a given name and comment.
    /// </summary>
    [Serializable]
    [DataContract(Name = "createVersion", Namespace = "")]
    public class CreateVersion
    {
        [DataMember(Name = "filepath")]
        public string FilePath { get; set; }

        [DataMember(Name = "versionname")]
        public string VersionName { get; set; }

        [DataMember(Name = "versioncomment")]
        public string VersionComment { get; set; }
    }

    /// <summary>
    /// Result of a version operation: the content of one version, the version list, a success flag
    /// and a status code.
    /// </summary>
    [Serializable]
    [DataContract(Name = "versionmanagementresult", Namespace = "")]
    public class VersionManagementResult //ok the result of versionmanagmenent
    {
        [DataMember(Name = "versioncontent")]
        public string VersionContent { get; set; }

        [DataMember(Name = "versioncollection")]
        public FileVersionCollection VersionCollection { get; set; }

        [DataMember(Name = "operationstatus")]
        public bool OperationStatus { get; set; }

        [DataMember(Name = "wastatuscode")]
        public WAStatusCode WaStatusCode { get; set; }
    }

    /// <summary>
    /// Input for comparing two versions, each named by an id and an as-of date string.
    /// CompareWithLatest and LatestVersionContentId point to the latest content; nothing here
    /// checks which members are present.
    /// </summary>
    [Serializable]
    [DataContract(Name = "versioncomparision", Namespace = "")]
    public class VersionComparision //ok . this is input model for comparison
    {
        [DataMember(Name = "oldversionid")]
        public string OldVersionId { get; set; }

        [DataMember(Name = "oldversionasofdate")]
        public string OldVersionAsOfDate { get; set; }

        [DataMember(Name = "newversionid")]
        public string NewVersionId { get; set; }

        [DataMember(Name = "newversionasofdate")]
        public string NewVersionAsOfDate { get; set; }

        [DataMember(Name = "versionfilepath")]
        public string VersionFilePath { get; set; }

        [DataMember(Name = "comparewithlatest")]
        public bool CompareWithLatest { get; set; }

        [DataMember(Name = "latestVersionContentId")]
        public string LatestVersionContentId { get; set; }
    }


    /// <summary>
    /// Section data saved as a template, plus the work item types it is meant for.
    /// </summary>
    [Serializable]
    [DataContract(Name = "smartdocssaveastemplate", Namespace = "")]
    public class SmartDocsSaveAsTemplate //ok
    {
        [DataMember(Name = "templatedata")]
        public SmartDocsSection TemplateData { get; set; }

        [DataMember(Name = "workitemtypes")]
        public List<string> WorkItemTypes { get; set; }
    }
    
    /// <summary>
    /// Carries the chosen and default area and iteration paths together with the document they
    /// apply to, given both as a SmartDocsFile object and as a file path.
    /// </summary>
    [Serializable]
    [DataContract(Name = "smartDocsAreaAndIterationPathModel", Namespace = "")]
    public class SmartDocsAreaAndIterationPathModel 
    {
        [DataMember(Name = "areaPath")]
        public string AreaPath { get; set; }

        [DataMember(Name = "iterationPath")]
        public string IterationPath { get; set; }

        [DataMember(Name = "smartDocsFile")]
        public SmartDocsFile SmartDocsFile { get; set; }

        [DataMember(Name = "defaultAreaPath")]
        public string DefaultAreaPath { get; set; }

        [DataMember(Name = "defaultIterationPath")]
        public string DefaultIterationPath { get; set; }

        [DataMember(Name = "filePath")]
        public string FilePath { get; set; }
    }
    #endregion
}

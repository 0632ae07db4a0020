/*
 * Presents one TFS client field definition as IFieldDefinition, enriched with data from a process
 * template, the owning work item type, and an optional REST API field instance. The client
 * definition supplies most properties directly. The process template, when present, decides UI
 * visibility and the display label, both looked up by work item type name and field reference
 * name. Allowed values come from the REST instance when it matches this field and has entries,
 * otherwise from the client definition.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class FieldDefinition : IFieldDefinition
    {
        private Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinition fieldDef;
        /// <summary>
        /// Optional; when null, visibility defaults to true and the label falls back to the
        /// definition's own name.
        /// </summary>
        private NativeProcessTemplate mNativeProcessTemplate;
        /// <summary>
        /// Only its Name is used for template lookups, so it must be non-null whenever a process
        /// template is supplied.
        /// </summary>
        private Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType mWorkItemType;
        /// <summary>
        /// May be null; the AllowedValues getter uses it only if its reference name matches this
        /// definition's, ignoring case.
        /// </summary>
        private Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemTypeFieldInstance mRestApiFieldIns;

        internal FieldDefinition(Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinition fieldDef, NativeProcessTemplate nativeProcessTemplate, Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType workItemType, Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemTypeFieldInstance restApiWiFieldIns)
        {
            this.fieldDef = fieldDef;
            this.mNativeProcessTemplate = nativeProcessTemplate;
            this.mWorkItemType = workItemType;
            this.mRestApiFieldIns = restApiWiFieldIns;
            IsAllowedValuesExist();
        }

        internal Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinition LocalFieldDefinition { get { return fieldDef; } }
        public bool CanSortBy => fieldDef.CanSortBy;

        public string HelpText => fieldDef.HelpText;

        public int Id => fieldDef.Id;

        public bool IsComputed => fieldDef.IsComputed;

        public bool IsEditable => fieldDef.IsEditable;

        public bool IsIndexed => fieldDef.IsIndexed;

        public bool IsQueryable => fieldDef.IsQueryable;

        public bool IsReportable => fieldDef.IsReportable;

        public bool IsVisibleOnUI
        { 
        get
            {
                // Without a template every field counts as visible.
                if (mNativeProcessTemplate == null)
                    return true;
                else
                    return mNativeProcessTemplate.CheckIsVisibleField(mWorkItemType.Name, fieldDef.ReferenceName);
            }
        }

        public string ReferenceName => fieldDef.ReferenceName;

        public string Name => fieldDef.Name;

        public string Label
        {
            get
            {
                string label = string.Empty;
                if (mNativeProcessTemplate == null)
                    label = fieldDef.Name;
                else
                    label = mNativeProcessTemplate.GetFieldDisplayName(mWorkItemType.Name, fieldDef.ReferenceName);

                if (!string.IsNullOrEmpty(label))
                    return label;
                return Name;
            }
        }

        public Type SystemType => fieldDef.SystemType;

        public ICollection<string> AllowedValues
        {
            get
            {
                ICollection<string> AllowedValues = null;
                string WorkItem = mWorkItemType == null ? "" : mWorkItemType.Name;
                string TeamProject = mWorkItemType == null || mWorkItemType.Project == null ? "" : mWorkItemType.Project.Name;
                // The REST source is used only when all four conditions hold: instance present,
                // list non-null, at least one entry, and a case-insensitive reference-name match.
                // For example "System.State" on the definition and "system.state" on the REST
                // instance match, and a REST list of two states is returned as it stands.
                if (mRestApiFieldIns != null && mRestApiFieldIns.AllowedValues != null && mRestApiFieldIns.AllowedValues.Count() > 0 && string.Equals(ReferenceName, mRestApiFieldIns.ReferenceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Returns the REST instance's own collection, not a copy.
                    AllowedValues = mRestApiFieldIns.AllowedValues;
                    int Count = AllowedValues == null ? 0 : AllowedValues.Count();
                }
                else
                {
                    // Fallback path: starts from an empty list, so callers get an empty collection
                    // rather than null when neither source has values.
                    AllowedValues = new List<string>();
                    bool NoFieldReference = mRestApiFieldIns == null;
                    bool ReferenceNameMatch = NoFieldReference || string.Equals(ReferenceName, mRestApiFieldIns.ReferenceName, StringComparison.InvariantCultureIgnoreCase);
                    string WiFieldReferenceName = NoFieldReference ? string.Empty : mRestApiFieldIns.ReferenceName;
                    try
                    {
                        // Client values are copied one by one; if reading them throws, the error
                        // is logged and the list built so far is returned.
                        if (fieldDef.AllowedValues != null && fieldDef.AllowedValues.Count > 0)
                        {
                            for (int i = 0; i < fieldDef.AllowedValues.Count; i++)
                            {
                                AllowedValues.Add(fieldDef.AllowedValues[i]);
                            }
                            int Count = AllowedValues == null ? 0 : AllowedValues.Count();
                        }

                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
                return AllowedValues;
            }
        }

        private void IsAllowedValuesExist()
        {
            ICollection<string> AllowedValues = null;
            string WorkItem = mWorkItemType == null ? "" : mWorkItemType.Name;
            string TeamProject = mWorkItemType == null || mWorkItemType.Project == null ? "" : mWorkItemType.Project.Name;
            if (mRestApiFieldIns != null && mRestApiFieldIns.AllowedValues != null && mRestApiFieldIns.AllowedValues.Count() > 0 && string.Equals(ReferenceName, mRestApiFieldIns.ReferenceName, StringComparison.InvariantCultureIgnoreCase))
            {
                AllowedValues = mRestApiFieldIns.AllowedValues;
                int Count = AllowedValues == null ? 0 : AllowedValues.Count();                
            }
            else
            {
                bool NoFieldReference = mRestApiFieldIns == null;
                bool ReferenceNameMatch = NoFieldReference || string.Equals(ReferenceName, mRestApiFieldIns.ReferenceName, StringComparison.InvariantCultureIgnoreCase);
                string WiFieldReferenceName = NoFieldReference ? string.Empty : mRestApiFieldIns.ReferenceName;
            }
        }



        public WIFieldType FieldType
        {
            get
            {
                // String is only the starting value; a failed parse sets fldType to the enum
                // default.
                WIFieldType fldType = WIFieldType.String;
                // Mapping is by member name: the client's FieldType is converted to its name and
                // parsed, case-sensitively, into a WIFieldType member with the same name.
                Enum.TryParse<WIFieldType>(fieldDef.FieldType.ToString(), out fldType);
                return fldType;
            }
        }
    }
}

/*
 * Identifies one work item at a given revision or live state, together with its field values, tree
 * position, iteration and shared steps. GetWorkItemKey and ParentPath build Path, and Path is the
 * only input to Equals and to both equality operators. The copy constructor and Clone differ in
 * two ways: the copy constructor tolerates null FieldValues and copies the shared steps list,
 * while Clone copies every member by value first.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    #region Data Contracts

    [Serializable]
    [DataContract(Namespace = "", Name = "revWorkItemInfo")]
    public class RevWorkItemInfo : System.ICloneable
    {
        /// <summary>
        /// A value of -1 means no update id is set, and SmartDocsIndex uses -1 in the same way.
        /// </summary>
        [DataMember(Name = "workItemUpdateId")]
        public int WorkItemUpdateId { get; set; } = -1;

        [DataMember(Name = "smartDocsIndex")]
        public int SmartDocsIndex { get; set; } = -1;

        /// <summary>
        /// Starts as true, so a new item counts as having its type in the template until told
        /// otherwise.
        /// </summary>
        [DataMember(Name = "workItemTypeExistInTemplate")]
        public bool WorkItemTypeExistInTemplate { get; set; } = true;
        public RevWorkItemInfo()
        {
        }

        /// <summary>
        /// A copy of the info: its values, its own field values and its own list of shared steps.
        /// </summary>
        public RevWorkItemInfo(RevWorkItemInfo source)
        {
            WorkItemUpdateId = source.WorkItemUpdateId;
            SmartDocsIndex = source.SmartDocsIndex;
            WorkItemTypeExistInTemplate = source.WorkItemTypeExistInTemplate;
            WorkItemId = source.WorkItemId;
            WorkItemRev = source.WorkItemRev;
            IsLive = source.IsLive;
            Type = source.Type;
            // A null FieldValues stays null here, while Clone would throw on it.
            FieldValues = (RevWorkItemFieldValues)source.FieldValues?.Clone();
            ParentPath = source.ParentPath;
            ToBeDeleted = source.ToBeDeleted;
            IsWiTypeChange = source.IsWiTypeChange;
            IterationPath = source.IterationPath;
            SmartDocsSeqId = source.SmartDocsSeqId;
            // Makes a new list holding the same step objects. WorkItemAsOf is not copied, so it
            // stays null.
            SharedStepsRevInfo = source.SharedStepsRevInfo == null ? null : new System.Collections.Generic.List<RevSharedStepsInfo>(source.SharedStepsRevInfo);
        }

        /// <summary>
        /// A live item always uses -1 in place of its update id. For example, id 42 with update 7
        /// gives "42_7_False", and live id 42 gives "42_-1_True".
        /// </summary>
        public string GetWorkItemKey()
        {
            return string.Format("{0}_{1}_{2}", this.WorkItemId, IsLive ? -1 : this.WorkItemUpdateId, this.IsLive);
        }

        #region attributes

        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "workItemRev")]
        public int WorkItemRev { get; set; }

        [Obsolete]
        [DataMember(Name = "workItemAsOf")]
        public System.DateTime? WorkItemAsOf { get; set; }

        [DataMember(Name = "isLive")]
        public bool IsLive { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "fieldValues")]
        public RevWorkItemFieldValues FieldValues { get; set; }

        // A root item's empty parent path stays empty when the UI binds a posted section, as the
        // package cache's path comparisons read it.
        [DataMember(Name = "parentPath")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ParentPath { get; set; }

        /// <summary>
        /// With ParentPath "\5_-1_True", item 42 at update 7 has the Path "\5_-1_True\42_7_False".
        /// A null ParentPath joins as an empty string, giving "\42_7_False".
        /// </summary>
        public string Path
        {
            get
            {
                return ParentPath + "\\" + GetWorkItemKey();
            }
        }

        [DataMember(Name = "toBeDeleted")]
        public bool ToBeDeleted { get; set; }

        [DataMember(Name = "isWiTypeChange")]
        public bool IsWiTypeChange { get; set; }

        [DataMember(Name = "iterationPath")]
        public string IterationPath { get; set; }

        [DataMember(Name = "smartDocsSeqId")]
        public int SmartDocsSeqId { get; set; }

        /// <summary>The shared steps a test case uses.</summary>
        [DataMember(Name = "sharedStepsRevInfo")]
        public System.Collections.Generic.List<RevSharedStepsInfo> SharedStepsRevInfo { get; set; }

        #endregion

        #region overrides
        /// <summary>
        /// Two infos are equal when their Paths match, even if their fields, type or revision
        /// differ. Any object that is not a RevWorkItemInfo falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            RevWorkItemInfo wiObj = obj as RevWorkItemInfo;
            if (wiObj == null)
                return base.Equals(obj);

            return this.Path == wiObj.Path;
        }

        public object Clone()
        {
            // MemberwiseClone shares every reference member with the source, including
            // SharedStepsRevInfo, but FieldValues is then replaced with a deep copy. FieldValues
            // must not be null.
            RevWorkItemInfo clone = (RevWorkItemInfo)this.MemberwiseClone();
            clone.FieldValues = (RevWorkItemFieldValues)this.FieldValues.Clone();
            return clone;
        }

        public static bool operator ==(RevWorkItemInfo obj1, RevWorkItemInfo obj2)
        {
            // ReferenceEquals is used for the null checks so that they do not call this operator
            // again. Two nulls are equal, and a null never equals an instance.
            if (ReferenceEquals(obj1, null) && ReferenceEquals(obj2, null))
            {
                return true;
            }
            else if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
            {
                return false;
            }
            else
            {
                return obj1.Equals(obj2);
            }
        }

        public static bool operator !=(RevWorkItemInfo obj1, RevWorkItemInfo obj2)
        {
            // This mirrors the == operator exactly, so both operators always return opposite
            // results.
            if (ReferenceEquals(obj1, null) && ReferenceEquals(obj2, null))
            {
                return false;
            }
            else if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
            {
                return true;
            }
            else
            {
                return !obj1.Equals(obj2);
            }
        }

        #endregion

    }
    #endregion
}

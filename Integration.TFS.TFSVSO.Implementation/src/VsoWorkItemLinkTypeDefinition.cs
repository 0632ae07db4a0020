/*
 * Adapts a WorkItemRelationType to the IWorkItemLinkTypeDefinition interface. Most flags are
 * looked up by key in the relation type's Attributes dictionary on each access, with a missing key
 * or an unparsable value giving false, while CanDelete and IsActive are fixed at true. The forward
 * end name is the relation type's Name, and the reverse end name comes from the caller.
 */
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoWorkItemLinkTypeDefinition : Torrarix.TfsClients.Api.IWorkItemLinkTypeDefinition
    {
        WorkItemRelationType mWorkItemLinkType;
        String mReverseEndName = String.Empty;
        internal VsoWorkItemLinkTypeDefinition(WorkItemRelationType workItemRelationType,String reverseName)
        {
            mWorkItemLinkType = workItemRelationType;
            // A null or empty reverse name falls back to the forward name, so both ends read the
            // same; for example a null reverse name with Name "Related" gives "Related" for both.
            if (String.IsNullOrEmpty(reverseName))
            {
                mReverseEndName = workItemRelationType.Name;
            }
            else
            {
                mReverseEndName = reverseName;
            }
        }
        #region IWorkItemLinkTypeDefinition Members

        public bool CanDelete
        {
            get {
                bool result = true;
                return result;
            }
        }

        public bool CanEdit
        {
            get
            {
                bool result = false;
                if (this.mWorkItemLinkType.Attributes.ContainsKey("editable"))
                {
                    // bool.TryParse accepts "True" or "true" regardless of case, which matches
                    // what ToString gives for a bool value; any other text leaves result false.
                    bool.TryParse(this.mWorkItemLinkType.Attributes["editable"].ToString(), out result);
                }
                return result;
            }
        }

        public string ForwardEndName
        {
            get 
            {
                return mWorkItemLinkType.Name;
            }
        }

        public bool IsActive
        {
            get
            {
                bool result = true;
                return result;
            }
        }

        public bool IsDirectional
        {
            get 
            {
                bool result = false;
                if (this.mWorkItemLinkType.Attributes.ContainsKey("directional"))
                {
                    bool.TryParse(this.mWorkItemLinkType.Attributes["directional"].ToString(), out result);
                }
                return result;
            }
        }

        public bool IsNonCircular
        {
            get
            {
                bool result = false;
                if (this.mWorkItemLinkType.Attributes.ContainsKey("acyclic"))
                {
                    bool.TryParse(this.mWorkItemLinkType.Attributes["acyclic"].ToString(), out result);
                }
                return result;
            }
        }

        /// <summary>
        /// Inverted: a type is one-to-many unless singleTarget parses as true. A missing key leaves
        /// result false and returns true; a value of "True" returns false.
        /// </summary>
        public bool IsOneToMany
        {
            get {
                bool result = false;
                if (this.mWorkItemLinkType.Attributes.ContainsKey("singleTarget"))
                {
                    bool.TryParse(this.mWorkItemLinkType.Attributes["singleTarget"].ToString(), out result);
                }
                return !result;
            }
        }

        public string LinkTopology
        {
            get 
            {
                // Empty when the relation type carries no topology attribute; otherwise the
                // attribute's text as given.
                string result = String.Empty;
                if (this.mWorkItemLinkType.Attributes.ContainsKey("topology"))
                {
                    result = this.mWorkItemLinkType.Attributes["topology"].ToString();
                }
                return result;
            }
        }

        public string ReferenceName
        {
            get 
            {
                return mWorkItemLinkType.ReferenceName;
            }
        }

        public string ReverseEndName
        {
            get 
            {
                return mReverseEndName;
            }
        }

        #endregion
    }
}

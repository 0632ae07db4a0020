/*
 * Wraps a work item relation as a related link and works out its display name and the name of its
 * opposite direction. The constructor takes the relation's title if it has one. Otherwise it
 * searches the relation-type dictionary for the entry whose reference name matches the relation's
 * Rel. The comment and lock flag are read from and written to the relation's attribute dictionary.
 * The related item's id is parsed from the end of the relation URL.
 */
using System;
using System.Collections.Generic;

using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Represents internal Vso Link
    /// </summary>
    internal class VsoLink : Torrarix.TfsClients.Api.IRelatedLink
    {
        private WorkItemRelation mWorkItemRelation;
        private string mName = string.Empty;
        private string mReverseName = string.Empty;

        public VsoLink(WorkItemRelation workItemRelation, IDictionary<string, WorkItemRelationType> relationTypes)
        {
            mWorkItemRelation = workItemRelation;

            // Without a title, Name becomes the dictionary key of the matching relation type; if
            // no type matches, both names stay empty.
            if (mWorkItemRelation.Title == null)
            {
                foreach (string key in relationTypes.Keys)
                {
                    if (string.Compare(relationTypes[key].ReferenceName, mWorkItemRelation.Rel
                        , StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        mName = key;

                        string sAttributeName = relationTypes[key].ReferenceName;
                        // For example, System.LinkTypes.Hierarchy-Forward splits into a base and a
                        // direction; only the first two parts are used.
                        string[] fields = sAttributeName.Split(new char[] { '-' });

                        // A reference name without a dash has no direction, so the link is its own
                        // reverse.
                        if (fields.Length == 1)
                        {
                            mReverseName = key;
                            return;
                        }

                        // Any direction other than forward, ignoring case, is treated as reverse,
                        // so Hierarchy-Forward looks up Hierarchy-Reverse and Hierarchy-Reverse
                        // looks up Hierarchy-Forward.
                        string sDirection = (string.Compare(fields[1], "forward", StringComparison.OrdinalIgnoreCase) == 0) ? "Reverse" : "Forward";
                        string lookUp = string.Format("{0}-{1}", fields[0], sDirection);

                        foreach (string key2 in relationTypes.Keys)
                        {
                            if (String.Compare(relationTypes[key2].ReferenceName, lookUp, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                mReverseName = key2;
                                return;
                            }
                        }

                        // If no opposite type exists, ReverseName stays empty.
                        return;
                    }
                }
            }
            else
            {
                // A titled relation keeps an empty ReverseName, because the relation types are not
                // consulted.
                mName = mWorkItemRelation.Title;
            }
        }

        internal WorkItemRelation InnerWorkItemRelation => mWorkItemRelation;

        #region ILink Members

        public string Name => mName;
        public string Comment
        {
            get
            {
                if (!mWorkItemRelation.Attributes.ContainsKey("comment"))
                {
                    return string.Empty;
                }

                return mWorkItemRelation.Attributes["comment"].ToString();
            }
            // Setting adds the key or overwrites it; when the key is absent, the getter returns an
            // empty string.
            set => mWorkItemRelation.Attributes["comment"] = value;
        }

        public bool IsLocked
        {
            get
            {
                bool val = false;
                // A missing isLocked attribute or an unparsable value reads as false.
                if (!mWorkItemRelation.Attributes.ContainsKey("isLocked"))
                {
                    return val;
                }

                Boolean.TryParse(mWorkItemRelation.Attributes["isLocked"].ToString(), out val);
                return val;
            }
            // The value is stored as a bool, and the getter parses its string form, so true
            // round-trips through "True".
            set => mWorkItemRelation.Attributes["isLocked"] = value;
        }

        /// <summary>
        /// A relation with no URL is treated as not yet saved.
        /// </summary>
        public bool IsNew => String.IsNullOrEmpty(mWorkItemRelation.Url);

        public string ReverseName => mReverseName;
        #endregion

        public int RelatedWorkItemId
        {
            get
            {
                int relatedId = -1;

                // Takes the text after the last slash, for example a URL ending in /workItems/42
                // gives 42.
                string relatedIdStr = mWorkItemRelation.Url.Substring(mWorkItemRelation.Url.LastIndexOf("/", StringComparison.CurrentCulture) + 1);
                int.TryParse(relatedIdStr, out relatedId);
                return relatedId;
            }
        }
    }
}

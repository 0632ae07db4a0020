using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the review response field filter information.
    /// </summary>
    [Serializable]
    [DataContract(Name = "reviewResponseFieldFilter", Namespace = "")]
    public class ReviewResponseFieldFilter
    {
        /// <summary>
        /// Holds the response action.
        /// </summary>
        private const string CONST_ACTION_NOT_DECIDED = "Not Decided";

        /// <summary>
        /// false : If response actions of the review is not fetched.
        /// </summary>
        private bool mIsReviewActionFetched;

        /// <summary>
        /// Holds the id of the review.
        /// </summary>
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }

        /// <summary>
        /// Holds the work item type [US, BUG, CR or TC].
        /// </summary>
        [DataMember(Name = "workitemTypeSelectors")]
        public List<WorkitemTypeSelector> WorkitemTypeSelectors { get; set; }

        /// <summary>
        /// Holds the work item type of all work items.
        /// </summary>
        [DataMember(Name = "allResponsesWorkitemType")]
        public List<WorkitemTypeSelector> AllResponsesWorkitemType { get; set; }

        /// <summary>
        /// Holds the details of the stake holders.
        /// </summary>
        [DataMember(Name = "stakeholders")]
        public List<UserInfo> Stakeholders { get; set; }

        /// <summary>
        /// Read only; it always returns the "Not Decided" action.
        /// </summary>
        [DataMember(Name = "ResponseActionNotDecided")]
        public static string ResponseActionNotDecided
        {
            get
            {
                return CONST_ACTION_NOT_DECIDED;
            }
        }

        /// <summary>
        /// Built fresh on each read: the admin actions and review actions are merged, duplicates
        /// are dropped, the list is sorted and null or empty entries are removed. Example: admin
        /// {Not Decided, Accept} plus review {Accept, Fix} gives {Accept, Fix, Not Decided}. Adding
        /// to the returned list does not change this filter.
        /// </summary>
        [DataMember(Name = "responseActions")]
        public List<string> ResponseActions
        {
            get
            {
                List<string> lActionStatesAll = new List<string>();
                if (this.mAdminPanelActions != null && this.mAdminPanelActions.Count > 0)
                {
                    lActionStatesAll.AddRange(this.mAdminPanelActions);
                }
                if (this.mReviewActions != null && this.mReviewActions.Count > 0)
                {
                    lActionStatesAll.AddRange(this.mReviewActions);
                }
                if (lActionStatesAll != null && lActionStatesAll.Count > 0)
                {
                    lActionStatesAll = lActionStatesAll.Distinct().ToList();
                    lActionStatesAll.Sort();
                    lActionStatesAll.RemoveAll(x => string.IsNullOrEmpty(x));
                }
                return lActionStatesAll;
            }
        }

        /// <summary>
        /// Holds the value of response actions of the review are fetched or not.
        /// false : If response actions of the review is not fetched.
        /// </summary>
        [DataMember(Name = "ResponseActionNotDecided")]
        public bool IsResponseActionsOfReviewFetched
        {
            get
            {
                return this.mIsReviewActionFetched;
            }
            set
            {
                this.mIsReviewActionFetched = value;
            }
        }

        /// <summary>
        /// Holds the response actions info defined in the admin panel.
        /// </summary>
        private List<string> mAdminPanelActions = new List<string>();

        /// <summary>
        /// Holds the response actions info defined in the admin panel.
        /// </summary>
        public List<string> GetResponseActionsOfConfiguration()
        {
            // Returns the live list, so changes made by a caller show up in ResponseActions until
            // the next set.
            return this.mAdminPanelActions;
        }

        /// <summary>
        /// Sets the response actions info defined in the admin panel.
        /// </summary>
        public void SetResponseActionsOfConfiguration(List<string> actionStates)
        {
            // The list is replaced, not cleared, so a list returned earlier by the getter keeps
            // its old contents.
            lock (this.mAdminPanelActions)
            {
                this.mAdminPanelActions = new List<string>();
                // "Not Decided" is always present, even when actionStates is null or empty.
                this.mAdminPanelActions.Add(ResponseActionNotDecided);
                if (actionStates != null && actionStates.Count > 0)
                {
                    // Duplicates are kept here; ResponseActions removes them when it merges.
                    this.mAdminPanelActions.AddRange(actionStates);
                    this.mAdminPanelActions.Sort();
                }
            }
        }

        /// <summary>
        /// Holds the response actions configured while sending review request.
        /// </summary>
        private List<string> mReviewActions = new List<string>();

        /// <summary>
        /// Holds the response actions configured while sending review request.
        /// </summary>
        public List<string> GetResponseActionsOfReview()
        {
            // Returns the live list, so changes made by a caller show up in ResponseActions until
            // the next set.
            return this.mReviewActions;
        }

        /// <summary>
        /// Sets the response actions configured while sending review request.
        /// </summary>
        public void SetResponseActionsOfReview(List<string> actionStates)
        {
            lock (this.mReviewActions)
            {
                // A null or empty input leaves an empty list and never null, so the getter and
                // ResponseActions do not need null checks.
                this.mReviewActions = new List<string>();
                if (actionStates != null && actionStates.Count > 0)
                {
                    this.mReviewActions.AddRange(actionStates);
                    // Duplicates are removed and the list is sorted here, unlike the admin panel
                    // list.
                    this.mReviewActions = this.mReviewActions.Distinct().ToList();
                    this.mReviewActions.Sort();
                }
            }
        }
    }
}

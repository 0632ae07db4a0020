/*
 * Settings of the review management module, one Feature per JSON key. The inherited name indexer
 * searches only ReviewResponse and then ReviewRequest. Every other feature here, from the
 * e-signature and credential settings to MrUserList, is reached only through its property.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class ReviewManagementSettings : Module
    {
        [JsonProperty("ReviewResponse")]
        public Feature ReviewResponse { get; set; }

        [JsonProperty("ReviewRequest")]
        public Feature ReviewRequest { get; set; }

        [JsonProperty("SectionsConfigurations")]
        public Feature SectionsConfigurations { get; set; }

        [JsonProperty("WorkitemDisplayFields")]
        public Feature WorkitemDisplayFields { get; set; }

        [JsonProperty("ReviewResponseActions")]
        public Feature ReviewResponseActions { get; set; }

        [JsonProperty("RulesConfigurations")]
        public Feature RulesConfigurations { get; set; }

        [JsonProperty("EmailConfigurable")]
        public Feature EmailConfigurable { get; set; }

        [JsonProperty("EmailReminder")]
        public Feature EmailReminder { get; set; }

        [JsonProperty("PostStateRule")]
        public Feature PostStateRule { get; set; }

        [JsonProperty("EsignatureConfiguration")]
        public Feature EsignatureConfiguration { get; set; }

        [JsonProperty("MRCredentialsApprovalConfiguration")]
        public Feature MRCredentialsApprovalConfiguration { get; set; }

        [JsonProperty("UserBlockingDurationConfiguration")]
        public Feature UserBlockingDurationConfiguration { get; set; }

        [JsonProperty("CredentialsExpiryConfigurations")]
        public Feature CredentialsExpiryConfigurations { get; set; }

        [JsonProperty("HyperlinkInWorkitem")]
        public Feature HyperlinkInWorkitem { get; set; }

        [JsonProperty("AuditReportExtension")]
        public Feature AuditReportExtension { get; set; }

        [JsonProperty("DueDateConfigurations")]
        public Feature DueDateConfigurations { get; set; }

        [JsonProperty("NonParticipantConfigurations")]
        public Feature NonParticipantConfigurations { get; set; }

        [JsonProperty("SubmitCommentConfigurations")]
        public Feature SubmitCommentConfigurations { get; set; }

        [JsonProperty("MandatoryApproverRoleConfigurations")]
        public Feature MandatoryApproverRoleConfigurations { get; set; }

        [JsonProperty("ShowReviewResponseActionsConfiguration")]
        public Feature ShowReviewResponseActionsConfiguration { get; set; }

        [JsonProperty("MrUserList")]
        public Feature MrUserList { get; set; }

        /// <summary>
        /// Built on the first GetFeatureList call from the two property values current then, and
        /// never rebuilt. Both properties should be set before any name lookup.
        /// </summary>
        private List<Feature> Features;

        public override List<Feature> GetFeatureList()
        {
            // ReviewResponse comes first, so if both features hold a field named X, the indexer
            // returns the ReviewResponse one. A field held only in SectionsConfigurations gives
            // null.
            return Features ?? (Features = new List<Feature>() { ReviewResponse, ReviewRequest });
        }
    }
}

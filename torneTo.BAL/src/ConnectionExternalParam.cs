/*
 * Data contracts for calls to the external service. ConnectionExternalParam carries where to
 * connect and as whom, SmartReportExternalParam adds the report to build, and
 * AddHyperLinkToWorkItemParam stands on its own. Because Namespace is empty, the XML form has no
 * namespace. Each member is read and written under the name in its DataMember attribute, not under
 * its property name.
 */
namespace torneTo.BAL
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using torneTo.Web.Common;

    /// <summary>
    /// The connection part of every external-service request: server, collection, project, team and
    /// the caller's credentials (a password or an OAuth access token).
    /// </summary>
    [Serializable]
    [DataContract(Name = "ConnectionExternalParam", Namespace = "")]
    public class ConnectionExternalParam
    {
        /// <summary>
        /// Members missing from incoming data keep their defaults: null for these strings and false
        /// for IsDefaultTeam.
        /// </summary>
        [DataMember(Name = "serverUrl")]
        public string ServerUrl { get; set; }

        [DataMember(Name = "collectionId")]
        public string CollectionId { get; set; }

        [DataMember(Name = "collectionName")]
        public string CollectionName { get; set; }

        [DataMember(Name = "projectUri")]
        public string ProjectUri { get; set; }

        [DataMember(Name = "projectName")]
        public string ProjectName { get; set; }

        [DataMember(Name = "teamGuid")]
        public string TeamGuid { get; set; }

        [DataMember(Name = "isDefaultTeam")]
        public bool IsDefaultTeam { get; set; }

        [DataMember(Name = "userId")]
        public string UserId { get; set; }

        /// <summary>
        /// UserPassword and OAuthAccessToken are the two credential choices, and the contract
        /// itself doesn't require either one.
        /// </summary>
        [DataMember(Name = "userPassword")]
        public string UserPassword { get; set; }

        [DataMember(Name = "domain")]
        public string Domain { get; set; }

        [DataMember(Name = "oAuthAccessToken")]
        public string OAuthAccessToken { get; set; }

        [DataMember(Name = "rootFolder")]
        public string RootFolder { get; set; }
    }

    /// <summary>
    /// A smart report over the given work items: the smart part (XML) and CSS to use, and the output.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SmartReportExternalParam", Namespace = "")]
    public class SmartReportExternalParam : ConnectionExternalParam
    {
        /// <summary>
        /// This is a derived contract, so the serialized form also holds the base connection
        /// members. With no Order given, DataContractSerializer writes the base members first, then
        /// these members in alphabetical order of their names.
        /// </summary>
        [DataMember(Name = "workItemDetails")]
        public List<SmartReportParam> WorkItemDetails { get; set; }

        [DataMember(Name = "smartPartModuleName")]
        public string SmartPartModuleName { get; set; }

        [DataMember(Name = "smartPartName")]
        public string SmartPartName { get; set; }

        [DataMember(Name = "cssName")]
        public string CssName { get; set; }

        [DataMember(Name = "reportName")]
        public string ReportName { get; set; }

        [DataMember(Name = "outputFormat")]
        public string OutputFormat { get; set; }

        [DataMember(Name = "wordTemplateName")]
        public string WordTemplateName { get; set; }
    }

    [DataContract(Name = "AddHyperLinkToWorkItemParam", Namespace = "")]
    public class AddHyperLinkToWorkItemParam
    {
        /// <summary>
        /// Id is an int, so a missing id deserializes as 0 and never as null.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "hyperLink")]
        public string HyperLink { get; set; }

        [DataMember(Name = "comments")]
        public string Comments { get; set; }
    }
}

/*
 * Declares the WCF contract for reading TFS groups, teams, features and effective rights, and for
 * setting group or module-section permissions. Values named in a UriTemplate come from the query
 * string, Guids included, and any other parameter is read from the request body.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IRightManagementService
    {
        [OperationContract(Name = "GetTfsGroupsAndTeams")]
        [WebInvoke(UriTemplate = "/GetTfsGroupsAndTeams", Method = "GET")]
        TfsGroupCollection GetTfsGroupsAndTeams();

		/// <summary>
		/// groupGuid is absent from the template, so it arrives as the POST body, as a string
		/// rather than a Guid.
		/// </summary>
		[OperationContract(Name = "GetFeaturesAndPermissions")]
		[WebInvoke(UriTemplate = "/GetFeaturesAndPermissions", Method = "POST")]
		RightManagementFeaturesAndPermissions GetFeaturesAndPermissions(string groupGuid);

		[OperationContract(Name = "GetTfsUserEffectiveRights")]
        [WebInvoke(UriTemplate = "/GetTfsUserEffectiveRights", Method = "GET")]
        EffectivePersmission[] GetTfsUserEffectiveRights();

        /// <summary>
        /// featureGroupIds is the body; the two Guids are parsed from query text, so a malformed
        /// value fails before the method runs.
        /// </summary>
        [OperationContract(Name = "SetGroupPermissions")]
        [WebInvoke(UriTemplate = "permissions/SetGroupPermissions?tfsGroupGuid={tfsGroupGuid}&featureState={featureState}&projectGuid={projectGuid}", Method = "POST")]
        bool SetGroupPermissions(List<string> featureGroupIds, Guid tfsGroupGuid, string featureState, Guid projectGuid);

        /// <summary>
        /// moduleSectionId is the body here, in place of the id list SetGroupPermissions takes.
        /// </summary>
        [OperationContract(Name = "SetModuleSectionDisableOnUi")]
        [WebInvoke(UriTemplate = "permissions/SetModuleSectionDisableOnUi?tfsGroupGuid={tfsGroupGuid}&featureState={featureState}&projectGuid={projectGuid}", Method = "POST")]
        bool SetModuleSectionDisableOnUi(Guid tfsGroupGuid, string moduleSectionId, string featureState, Guid projectGuid);
    }
}

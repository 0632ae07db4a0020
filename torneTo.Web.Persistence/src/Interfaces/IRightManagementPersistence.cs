/*
 * Declares storage for group-based feature permissions: registering groups with a permission map
 * and computing effective rights per group or user.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Interfaces
{
    public interface IRightManagementPersistence
    {
        void AddTfsGroupInDb(List<TfsGroup> tfsGroups, Dictionary<string, string> featuresPermission, string fileVersion);

        OperationResult GetTfsGroupEffectivePermission(TfsGroup tfsGroup);

        EffectivePersmission[] GetUserFeatureRights(TfsUserInfo userInfo, string projectUri);

        /// <summary>
        /// The same feature value is applied to every listed feature id for one group within one
        /// project.
        /// </summary>
        OperationResult SetGroupsPermissions(Guid tfsGroupGuid, List<string> featureIds, string featureValue,
            Guid projectGuid);
    }
}

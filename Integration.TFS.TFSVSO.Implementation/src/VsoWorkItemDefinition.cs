/*
 * Presents one work item type, together with its field instances and field list, as an
 * IWorkItemDefinition. Name and Description are read straight from the stored WorkItemType, while
 * field definitions are built on demand from all four values given to the constructor.
 */
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System.Collections.Generic;
using Integration.TFS.TFSVSO.Classes;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoWorkItemDefinition : Torrarix.TfsClients.Api.IWorkItemDefinition
    {
        WITrackingHttpClientParam mWiTrackingHttpClientParam;
        WorkItemType mWorkItemType;
        List<WorkItemTypeFieldInstance> mWorkItemFieldInstances;
        List<WorkItemField> mWorkItemFields;
        /// <summary>
        /// Stores the caller's lists themselves rather than copies, so later changes to those lists
        /// are seen by FieldDefinitions.
        /// </summary>
        internal VsoWorkItemDefinition(
            WITrackingHttpClientParam wiTrackingHttpClientParam,
            WorkItemType workItemType,
            List<WorkItemTypeFieldInstance> workItemFieldInstanceInstances,
            List<WorkItemField> workItemFields
            )
        {
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            mWorkItemType = workItemType;
            mWorkItemFieldInstances = workItemFieldInstanceInstances;
            mWorkItemFields = workItemFields;
        }
        public string Description
        {
            get
            {
                return mWorkItemType.Description;
            }
        }

        public Torrarix.TfsClients.Api.IFieldDefinitionCollection FieldDefinitions
        {
            // A new collection object is built on each read and not cached, so two reads return
            // different instances over the same data.
            get
            {
                return new VsoFieldDefinitionCollection(
                  mWiTrackingHttpClientParam, 
                  mWorkItemType, 
                  mWorkItemFieldInstances ,
                  mWorkItemFields
                  );
            }
        }

        public string Name
        {
            get
            {
                return mWorkItemType.Name;
            }
        }
    }
}

/*
 * Wraps a work item type together with a native process template and a list of REST API field
 * instances. Name and Description come straight from the type, while each read of FieldDefinitions
 * builds a FieldDefinitionCollection from the type's field definitions and both extra sources.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Collections.Generic;
using AgileWork = Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;

namespace Integration.TFS.TFS2017.Implementation
{
    class WorkItemDefinition : IWorkItemDefinition
    {
        WorkItemType wiDefinition;
        NativeProcessTemplate mNativeProcessTemplate;
        List<AgileWork.WorkItemTypeFieldInstance> mRestApiWiFieldIns;

        /// <summary>
        /// All three arguments are stored as given without checks, so a null type fails only when a
        /// property is read.
        /// </summary>
        internal WorkItemDefinition(WorkItemType type, NativeProcessTemplate nativeProcessTemplate, List<AgileWork.WorkItemTypeFieldInstance> restApiWiFieldIns)
        {
            wiDefinition = type;
            mNativeProcessTemplate = nativeProcessTemplate;
            mRestApiWiFieldIns = restApiWiFieldIns;
        }
                       
        internal WorkItemType LocalWorkItemDefinition
        {
            get { return wiDefinition; }
        }

        #region IWorkItemDefinition Members
        public string Description
        {
            get { return wiDefinition.Description; }
        }

        public IFieldDefinitionCollection FieldDefinitions
        {
            get
            {
                // A new wrapper is built on every read, so two reads return distinct objects.
                IFieldDefinitionCollection definitionCollection = new FieldDefinitionCollection(wiDefinition.FieldDefinitions, mNativeProcessTemplate, wiDefinition, mRestApiWiFieldIns);
                return definitionCollection;
            }
        }
        public string Name
        {
            get { return wiDefinition.Name; }
        }
        #endregion //IWorkItemDefinition Members
    }

}

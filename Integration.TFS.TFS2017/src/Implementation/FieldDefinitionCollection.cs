/*
 * Exposes the TFS client's field definitions for one work item type through
 * IFieldDefinitionCollection. Each lookup by index, name or id fetches the client definition,
 * pairs it with the REST field instance of the same reference name, and wraps both, together with
 * the process template and work item type, in a new FieldDefinition. Contains and IndexOf go
 * straight to the client collection. VisibleFieldsData parses the work item type's display form
 * XML into a new XmlDocument.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class FieldDefinitionCollection : IFieldDefinitionCollection
    {
        private Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinitionCollection fieldDefCollection;
        private NativeProcessTemplate mNativeProcessTemplate;
        private Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType mWorkItemType;
        /// <summary>
        /// REST field instances for the work item type; may be null, in which case definitions get
        /// no REST data and their allowed values come from the client only.
        /// </summary>
        private List<WorkItemTypeFieldInstance> mRestApiWiFieldIns;

        internal FieldDefinitionCollection(Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinitionCollection fieldDefCollection, NativeProcessTemplate nativeProcessTemplate, Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType workItemType, List<WorkItemTypeFieldInstance> restApiWiFieldIns)
        {
            this.fieldDefCollection = fieldDefCollection;
            this.mNativeProcessTemplate = nativeProcessTemplate;
            this.mWorkItemType = workItemType;
            this.mRestApiWiFieldIns = restApiWiFieldIns;
        }
        public int Count => fieldDefCollection.Count;

        public XmlDocument VisibleFieldsData
        {
            get
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Parses on every access; a display form that is not well-formed XML makes LoadXml
                // throw XmlException to the caller.
                xmlDoc.LoadXml(mWorkItemType.DisplayForm);
                return xmlDoc;
            }
        }

        public IFieldDefinition this[int index]
        {
            get
            {
                var def = fieldDefCollection[index];
                Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemTypeFieldInstance restApiWiFieDefIns = null;
                if (def != null && mRestApiWiFieldIns != null)
                {
                    // First entry whose reference name matches ignoring case; with no match the
                    // definition is built with a null REST instance.
                    restApiWiFieDefIns = mRestApiWiFieldIns.FirstOrDefault(x => string.Equals(x.ReferenceName, def.ReferenceName, System.StringComparison.InvariantCultureIgnoreCase));
                }
                IFieldDefinition restApiWiFieFld = new FieldDefinition(def, mNativeProcessTemplate, mWorkItemType, restApiWiFieDefIns);
                return restApiWiFieFld;
            }
        }

        public IFieldDefinition this[string name]
        {
            get
            {
                try
                {
                    // Unlike the int indexer, any failure in this lookup is caught below and
                    // turned into a null result without logging.
                    var def = fieldDefCollection[name];
                    Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemTypeFieldInstance restApiWiFieDefIns = null;
                    if (def != null && mRestApiWiFieldIns != null)
                    {
                        restApiWiFieDefIns = mRestApiWiFieldIns.FirstOrDefault(x => string.Equals(x.ReferenceName, def.ReferenceName, System.StringComparison.InvariantCultureIgnoreCase));
                    }
                    IFieldDefinition restApiWiFieFld = new FieldDefinition(def, mNativeProcessTemplate, mWorkItemType, restApiWiFieDefIns);
                    return restApiWiFieFld;
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

        public bool Contains(IFieldDefinition fieldDefinition)
        {
            // The cast requires this assembly's FieldDefinition type; other implementations throw
            // InvalidCastException.
            Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinition field = ((FieldDefinition)fieldDefinition).LocalFieldDefinition;
            return fieldDefCollection.Contains(field);
        }

        public bool Contains(int id)
        {
            return fieldDefCollection.Contains(id);
        }

        public bool Contains(string name)
        {
            return fieldDefCollection.Contains(name);
        }

        public IFieldDefinition GetById(int id)
        {
            // Same pairing as the indexers, but exceptions from the client lookup reach the
            // caller.
            var def = fieldDefCollection.GetById(id);
            Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemTypeFieldInstance restApiWiFieDefIns = null;
            if (def != null && mRestApiWiFieldIns != null)
            {
                restApiWiFieDefIns = mRestApiWiFieldIns.FirstOrDefault(x => string.Equals(x.ReferenceName, def.ReferenceName, System.StringComparison.InvariantCultureIgnoreCase));
            }
            IFieldDefinition restApiWiFieFld = new FieldDefinition(def, mNativeProcessTemplate, mWorkItemType, restApiWiFieDefIns);
            return restApiWiFieFld;
        }

        public int IndexOf(IFieldDefinition fieldDefinition)
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.FieldDefinition field = ((FieldDefinition)fieldDefinition).LocalFieldDefinition;
            return fieldDefCollection.IndexOf(field);
        }
    }
}

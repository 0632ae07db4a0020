/*
 * Presents the fields of one work item type as a collection of field definitions that can be
 * looked up by position or by name. The constructor keeps the type's field instances and the list
 * of all known fields, and parses the type's form XML so that field visibility can be checked.
 * Each indexer builds a new VsoFieldDefinition on every call. That definition pairs a field
 * instance with the entry of the same reference name from the full field list, plus a flag saying
 * whether the form has a control bound to that field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal class VsoFieldDefinitionCollection : Torrarix.TfsClients.Api.IFieldDefinitionCollection
    {
        WITrackingHttpClientParam mWiTrackingHttpClientParam = null;
        List<WorkItemTypeFieldInstance> mWorkItemFieldItemTypeFieldInstances = null;
        List<WorkItemField> mAllWorkItemFields = null;

        internal VsoFieldDefinitionCollection(Integration.TFS.TFSVSO.Classes.WITrackingHttpClientParam wiTrackingHttpClientParam, WorkItemType workItemType, List<WorkItemTypeFieldInstance> workItemTypeFieldInstances, List<WorkItemField> allWorkItemFields)
        {
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            mWorkItemFieldItemTypeFieldInstances = workItemTypeFieldInstances;
            mAllWorkItemFields = allWorkItemFields;
            mVisibleFieldsData = new XmlDocument();
            // The whole form is lowercased, so IsFieldVisibleOnUI only has to lowercase the
            // reference name to match without regard to case; element and attribute names in its
            // XPath must be lowercase for the same reason.
            mVisibleFieldsData.LoadXml(workItemType.XmlForm.ToLower());
        }

        XmlDocument mVisibleFieldsData = null;
        private bool IsFieldVisibleOnUI(string referenceName)
        {
            bool isFieldVisibleOnUi = false;
            // Finds a control element below any other element whose fieldname attribute equals the
            // lowercased name, for example System.Title becomes system.title; a field counts as
            // visible only when such a control exists.
            XmlNode element = mVisibleFieldsData.SelectSingleNode(string.Format("//*/control[@fieldname='{0}']", referenceName.ToLower()));
            isFieldVisibleOnUi = (element != null);
            return isFieldVisibleOnUi;
        }
        #region IFieldDefinitionCollection Members

        /// <summary>
        /// The number of field instances, which also sets the valid range 0 to Count-1 for the
        /// integer indexer.
        /// </summary>
        public int Count { get { return mWorkItemFieldItemTypeFieldInstances.Count; } }
        public XmlDocument VisibleFieldsData { get { return mVisibleFieldsData; } }

        public Torrarix.TfsClients.Api.IFieldDefinition this[int index]
        {
            get
            {
                // An index out of range returns null instead of throwing.
                if (index < 0 || index >= mWorkItemFieldItemTypeFieldInstances.Count)
                {
                    return null;
                }

                string fieldRefName = mWorkItemFieldItemTypeFieldInstances[index].ReferenceName;

                // The instance is found again by reference name, so if names repeat, the first
                // match is used; List.Find gives null when the full field list has no entry with
                // that name.
                return new VsoFieldDefinition(mWiTrackingHttpClientParam, mWorkItemFieldItemTypeFieldInstances.Find(field => field.ReferenceName == fieldRefName),
                    mAllWorkItemFields.Find(field => field.ReferenceName == fieldRefName), IsFieldVisibleOnUI(fieldRefName));
            }
        }

        public Torrarix.TfsClients.Api.IFieldDefinition this[string name]
        {
            get
            {
                // Compares the instance's own reference name and display name with exact,
                // case-sensitive equality, and the first match wins; no match returns null.
                List<WorkItemTypeFieldInstance> definitionList =
                    mWorkItemFieldItemTypeFieldInstances.Where(c => c.ReferenceName == name
                    || c.Name == name
                    ).ToList
                    ();

                if (definitionList.Any())
                {
                    string fieldRefName = definitionList[0].ReferenceName;

                    return new VsoFieldDefinition(mWiTrackingHttpClientParam, definitionList[0], mAllWorkItemFields.Find(instance => instance.ReferenceName == fieldRefName), IsFieldVisibleOnUI(fieldRefName));
                }

                return null;
            }
        }

        public bool Contains(Torrarix.TfsClients.Api.IFieldDefinition fieldDefinition)
        {
            // Unlike the indexers, this compares against the nested Field's reference name and
            // name, and tests the definition's Name against both.
            List<WorkItemTypeFieldInstance> definitionList =
                   mWorkItemFieldItemTypeFieldInstances.Where(c => c.Field.ReferenceName == fieldDefinition.Name
                   || c.Field.Name == fieldDefinition.Name
                   ).ToList
                   ();

            return definitionList.Any();
        }

        public bool Contains(int id)
        {
            return false;
        }

        public bool Contains(string name)
        {
            List<WorkItemTypeFieldInstance> definitionList =
                  mWorkItemFieldItemTypeFieldInstances.Where(c => c.Field.ReferenceName == name
                  || c.Field.Name == name
                  ).ToList
                  ();

            return definitionList.Any();
        }

        public Torrarix.TfsClients.Api.IFieldDefinition GetById(int id)
        {
            return null;
        }

        public int IndexOf(Torrarix.TfsClients.Api.IFieldDefinition fieldDefinition)
        {
            List<WorkItemTypeFieldInstance> definitionList =
                     mWorkItemFieldItemTypeFieldInstances.Where(c => c.Field.ReferenceName == fieldDefinition.Name
                     || c.Field.Name == fieldDefinition.Name
                     ).ToList
                     ();

            if (definitionList.Any())
            {
                // Returns the position of the first match in the original list, so the result can
                // be used with this[int].
                return mWorkItemFieldItemTypeFieldInstances.IndexOf(definitionList[0]);
            }

            return -1;
        }

        #endregion
    }
}

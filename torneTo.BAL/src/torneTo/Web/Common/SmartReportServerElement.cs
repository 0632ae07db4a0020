/*
 * Wraps a server element with its XML hierarchy and parent id, copying the element's type and id
 * once at construction; revision, update and link fields are left for callers to set.
 */
using System;

using torneTo.Web.Persistence;

using SFUtility;

namespace torneTo.Web.Common
{
    internal class SmartReportServerElement
    {  
        /// <summary>
        /// If either argument is null, the constructor returns before any assignment, so every
        /// property keeps its default: null references, and 0 (not -1) for the ids.
        /// </summary>
        public SmartReportServerElement(IServerElement serverElement, XMLStrct xmlWiHierarchy, int parentID)
        {
            if (serverElement == null || xmlWiHierarchy == null)
            {
                return;
            }

            ServerElement = serverElement;
            XmlWiHierarchy = xmlWiHierarchy;
            WorkItemType = serverElement.Type;
            ParentId = parentID;
            ID = serverElement.Id;
            // Both start at -1 until a caller sets them through the public setters.
            RevisionId = -1;
            UpdateId = -1;
        }

        public int ParentId { get; private set; }

        public int ID { get; private set; }

        public int RevisionId { get; set; }

        public int UpdateId { get; set; }

        public string WorkItemType { get; private set; }

        public IServerElement ServerElement { get; private set; }

        public XMLStrct XmlWiHierarchy { get; private set; }

        public SmartReportServerElementHierarchy Links { get; set; }

    }
}

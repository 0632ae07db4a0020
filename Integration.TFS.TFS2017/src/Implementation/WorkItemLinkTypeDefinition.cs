/*
 * Exposes a TFS client WorkItemLinkType as IWorkItemLinkTypeDefinition, forwarding each flag and
 * name on access. The forward and reverse end names come from the link type's two ends, and
 * LinkTopology is given as the text of the client's enum value.
 */
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class WorkItemLinkTypeDefinition : IWorkItemLinkTypeDefinition
    {
        private Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType wiLinkTypeDefinition;
        internal WorkItemLinkTypeDefinition(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType type)
        {
            wiLinkTypeDefinition = type;
        }
        /// <summary>
        /// Gives adapter code the underlying client link type, for example when creating links of
        /// this type.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkType LocalWorkItemLinkTypeDefinition { get { return wiLinkTypeDefinition; } }

        public bool CanDelete => wiLinkTypeDefinition.CanDelete;

        public bool CanEdit => wiLinkTypeDefinition.CanEdit;

        public string ForwardEndName => wiLinkTypeDefinition.ForwardEnd.Name;

        public bool IsActive => wiLinkTypeDefinition.IsActive;

        public bool IsDirectional => wiLinkTypeDefinition.IsDirectional;

        public bool IsNonCircular => wiLinkTypeDefinition.IsNonCircular;

        public bool IsOneToMany => wiLinkTypeDefinition.IsOneToMany;

        /// <summary>
        /// Converted with ToString, so callers receive the topology member name as text rather than
        /// the enum.
        /// </summary>
        public string LinkTopology => wiLinkTypeDefinition.LinkTopology.ToString();

        public string ReferenceName => wiLinkTypeDefinition.ReferenceName;

        public string ReverseEndName => wiLinkTypeDefinition.ReverseEnd.Name;
    }
}

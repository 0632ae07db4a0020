/*
 * Holds a component name and a flag that says whether ghost links are allowed in the template
 * designer.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TemplateDesignerConfigParams")]
    public class TemplateDesignerConfigParams
    {
        #region Properties

        /// <summary>
        /// Neither property has a DataMember attribute, so DataContractSerializer leaves both out.
        /// </summary>
        public string ComponentName { get; set; }
        public bool IsGhostLinkAllowed{ get; set; }
        #endregion Properties
    }
}

/*
 * Defines two data contracts with empty namespaces whose members serialize under the camel-case
 * names in their DataMember attributes. WorkitemTypeSelector pairs an id, a type and a color code
 * with a Name key that is computed from the type on every read, so the two can't drift apart.
 * ReviewRulesSectionAdminSettings holds rules, approval and due-date settings as plain strings.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    [DataContract(Name = "workitemTypeSelector", Namespace = "")]
    [Serializable]
    public class WorkitemTypeSelector
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name
        {
            get
            {
                // Starting from empty means a null or empty Type yields an empty name rather than
                // null.
                var name = string.Empty;
                if (!string.IsNullOrEmpty(Type))
                    name = Type.Replace(" ", string.Empty).ToLowerInvariant();
                return name;
            }
        }

        [DataMember(Name = "type")]
        public string Type { get; set; }
        
        [DataMember(Name = "colorCode")]
        public string ColorCode { get; set; }
    }

    /// <summary>
    /// Every setting is a string, including the Checked flags and the due-date value, so callers
    /// must parse them, and nothing here checks their format.
    /// </summary>
    [DataContract(Name = "ReviewRulesSectionAdminSettings ", Namespace = "")]
    public class ReviewRulesSectionAdminSettings
    {
        [DataMember(Name = "rulesSection")]
        public string RulesSection { get; set; }

        [DataMember(Name = "rulesApproveAsPackage")]
        public string RulesApproveAsPackage { get; set; }

        [DataMember(Name = "rulesApproveAsPackageChecked")]
        public string RulesApproveAsPackageChecked { get; set; }

        [DataMember(Name = "RulesReenterPassword")]
        public string RulesReenterPassword { get; set; }

        [DataMember(Name = "rulesReenterPasswordChecked")]
        public string RulesReenterPasswordChecked { get; set; }

        [DataMember(Name = "rulesStatesVisible")]
        public string RulesStatesVisible { get; set; }

        [DataMember(Name = "showDueDateSection")]
        public string ShowDueDateSection { get; set; }

        [DataMember(Name = "defaultDueDateChecked")]
        public string DefaultDueDateChecked { get; set; }

        [DataMember(Name = "defaultDueDateValue")]
        public string DefaultDueDateValue { get; set; }

        [DataMember(Name = "allowInitiatorChangeDefaultDueDate")]
        public string AllowInitiatorChangeDefaultDueDate { get; set; }

        [DataMember(Name = "showAutoCloseCheckBox")]
        public string ShowAutoCloseCheckBox { get; set; }

        [DataMember(Name = "isAutoCloseSilent")]
        public string IsAutoCloseSilent { get; set; }

        [DataMember(Name = "allowInitiatorClearDueDate")]
        public string AllowInitiatorClearDueDate { get; set; }

        [DataMember(Name = "allowInitiatorExtendDueDate")]
        public string AllowInitiatorExtendDueDate { get; set; }

        [DataMember(Name = "mandatoryApproverRole")]
        public string MandatoryApproverRole { get; set; }
    }
}

/*
 * The licence state sent as a data contract with lower-camel-case member names and an empty
 * namespace, together with the LicenseType enum of licence kinds. Several enum names are aliases
 * of one value, so a value read back may format under either name.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>The licence state the licence check reports to the UI and the services.</summary>
    [DataContract(Name = "licenseInfo", Namespace = "")]
    [Serializable]
    public class LicenseInfo
    {
        [DataMember(Name = "licenseType")]
        public LicenseType LicenseType { get; set; }
        [DataMember(Name = "productDefined")]
        public bool ProductDefined { get; set; }
        [DataMember(Name = "productActivated")]
        public bool ProductActivated { get; set; }
        [DataMember(Name = "licenseValidated")]
        public bool LicenseValidated { get; set; }
        [DataMember(Name = "licenseActivationFailedMessage")]
        public string LicenseActivationFailedMessage { get; set; }
        /// <summary>
        /// DaysLeft is a plain int; nothing here keeps it in step with IsTrialExpired.
        /// </summary>
        [DataMember(Name = "daysLeft")]
        public int DaysLeft { get; set; }
        [DataMember(Name = "isTrialExpired")]
        public bool IsTrialExpired { get; set; }
        [DataMember(Name = "allowedFeatures")]
        public List<string> AllowedFeatures { get; set; }
        [DataMember(Name = "stakeHolderOperations")]
        public List<StakeHolderFeaturesAndOperations> StakeHolderOperations { get; set; }
        [DataMember(Name = "isAllFloatingSeatReserved")]
        public bool IsAllFloatingSeatReserved { get; set; }
        [DataMember(Name = "serverIdentifier")]
        public string ServerIdentifier { get; set; }
        [DataMember(Name = "planId")]
        public string PlanId { get; set; }
        [DataMember(Name = "profileCount")]
        public int ProfileCount { get; set; }
    }

    /// <summary>Kinds of licence. Names that differ only in spelling share a value.</summary>
    public enum LicenseType
    {
        /// <summary>
        /// None is 0, which is also the default of any LicenseType field, so an unset LicenseInfo
        /// reports None.
        /// </summary>
        None = 0,
        NONE = None,
        /// <summary>
        /// The values are implicit and count on from the member before: NONE is 0, so FreeTrial is
        /// 1, Trial 2, up to NODELOCK_FLOATING at 6.
        /// </summary>
        FreeTrial,
        Trial,
        OnlineTrial,
        Demo,
        NODELOCK,
        NODELOCK_FLOATING,
        NodeLockingFloating = NODELOCK_FLOATING,
        /// <summary>
        /// Follows the alias NodeLockingFloating (6), so it gets 7 and does not collide with any
        /// member.
        /// </summary>
        NODELOCK_USERBASED,
        NetworkNode,
        CLOUD,
        StandAlone,
        StakeHolder,
        Stakeholder = StakeHolder,
        /// <summary>
        /// Stakeholder repeats StakeHolder's 11, so this one is 12.
        /// </summary>
        LifetimeStakeHolder,
        LifetimeFloating,
        FloatingUser,
        ExtendedFloatingUser,
        MonthlySubscription,
        MonthlySubscriptionFloating,
        CoDeveloperPlus,
        TornetoCore,
        InternallyFree,
        /// <summary>
        /// Since the numbers are implicit, inserting a member before the end shifts every later
        /// value, so any number stored elsewhere would then name a different kind.
        /// </summary>
        FreeForCustomer
    }
}

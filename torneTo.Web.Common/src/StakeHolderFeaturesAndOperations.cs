/*
 * Data contract pairing a feature name with lists of allowed and not allowed entries; the lists
 * are public fields and stay null until assigned.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;

    [Serializable]
    [DataContract(Name = "StakeHolderFeaturesAndOperations", Namespace = "")]
    public class StakeHolderFeaturesAndOperations
    {
        [DataMember(Name = "featurename")]
        public string FeatureName;

        [DataMember(Name = "allowedfeatures")]
        public List<string> AllowedFeatures;

        [DataMember(Name = "notallowedfeatures")]
        public List<string> NotAllowedFeatures;
    }
}

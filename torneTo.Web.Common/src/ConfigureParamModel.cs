/*
 * Carries one configuration parameter as an id, name and value plus two selection flags, with the
 * wire names set through DataMember attributes.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    public class ConfigureParamModel
    {
        [DataMember(Name = "id")]
        public string? Id
        {
            get;
            set;
        }
        [DataMember(Name = "configParamName")]
        public string? ConfigParamName
        {
            get;
            set;
        }
        [DataMember(Name = "configParamValue")]
        public string? ConfigParamValue
        {
            get;
            set;
        }
        [DataMember(Name = "isSelected")]
        public bool IsSelected
        {
            get;
            set;
        }
        /// <summary>
        /// Exchanged under the name selectedAll rather than isSelectedAll, so payloads must use
        /// that key; when the key is missing the flag stays false.
        /// </summary>
        [DataMember(Name = "selectedAll")]
        public bool IsSelectedAll
        {
            get;
            set;
        }
    }
}

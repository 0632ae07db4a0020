/*
 * Extends ScFileItem with HTML content and an info string; neither added property is marked
 * DataMember.
 */
using System;
using System.Runtime.Serialization;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Simulation.Models
{

    [Serializable,DataContract(Name = "FileJsonData",Namespace = "")]
    public class FileJsonData : ScFileItem
    {
        public string htmlContent { get; set; }
        public string Info { get; set; }
    }
}

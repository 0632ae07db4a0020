using System;
using System.Collections.Generic;

namespace SFUtility
{
    /// <summary>
    /// One work item level of a smart-report XML template: its type, the properties shown for it
    /// (reference name with its options), the link types and child levels under it, and its filters
    /// (property reference name to filter list).
    /// </summary>
    public class XMLStrct
    {
        public string workItemType;
        public List<Tuple<string, object>> properties = new List<Tuple<string, object>>();
        public List<string> linkTypes;
        public List<XMLStrct> links = new List<XMLStrct>();
        public Dictionary<string, List<Filter>> filter = new Dictionary<string, List<Filter>>();
        public string testRunConfiguration;
        public bool isConfigLinkType;
    }

    /// <summary>A filter on a property value, combined with the previous one by operatorType.</summary>
    public class Filter
    {
        public string operatorType;
        public string operatorValue;
        public string propertyValue;
    }

    public enum OperatorType { And, Or }

    public enum OperatorValue { Contains, StartWith }

    /// <summary>Options of the virtual "linked work items" property: the fields shown, work item types and link types (comma lists).</summary>
    public class smartReportLinkedWorkitem
    {
        public Dictionary<string, string> properties = new Dictionary<string, string>();
        public string workItemType;
        public string linkType;
    }

    /// <summary>Options of the test steps property.</summary>
    public class smartReportStepsDetail
    {
        public bool isIncludeParameterValues;
        public bool isPreviewAttachment;
        public bool isIncludeSubSharedSteps;
        public bool isIncludeSharedParameters;
    }

    /// <summary>Options of the test parameters property.</summary>
    public class smartReportParametersDetail
    {
        public bool isIncludeSharedParameters;
    }

    /// <summary>Status codes of smart-report configuration file faults.</summary>
    public enum CRErrorCode
    {
        FileNotFound = 1
    }
}

using System;
using System.Collections.Generic;

namespace torneTo.Web.Common.Entities.TestCases
{
    /// <summary>
    /// Defines the <see cref="TestCaseParameterValues" />.
    /// </summary>
    public class TestCaseParameterValues
    {
        /// <summary>
        /// Gets or sets the ParamValues.
        /// </summary>
        public Dictionary<string, List<string>> ParamValues { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether isContainSharedParameters.
        /// </summary>
        public bool isContainSharedParameters { get; set; }

        /// <summary>
        /// Gets or sets the SharedParameters.
        /// </summary>
        public SharedParameters SharedParameters { get; set; }
    }

    /// <summary>
    /// Defines the <see cref="SharedParameters" />.
    /// </summary>
    public class SharedParameters
    {
        /// <summary>
        /// Gets or sets the SharedParamId.
        /// </summary>
        public int SharedParamId { get; set; }

        /// <summary>
        /// Gets or sets the SharedParamTitle.
        /// </summary>
        public string SharedParamTitle { get; set; }

        /// <summary>
        /// Gets or sets the SharedParameterNames.
        /// </summary>
        public IList<string> SharedParameterNames { get; set; }

        /// <summary>
        /// Gets or sets the ParamValues.
        /// </summary>
        public Dictionary<string, List<string>> ParamValues { get; set; }

        /// <summary>
        /// Gets or sets the Uri.
        /// </summary>
        public Uri Uri { get; set; }
    }
}

using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation
{
    /// <summary>
    /// What one review file in the mirrored source control holds: the review's meta info with its
    /// responses and its work item field responses.
    /// </summary>
    public class ReviewSourceControlFile
    {
        public ReviewMetaInfo ReviewMetaInfo { get; set; }
        public List<ReviewResponseMetaInfo> ReviewResponseMetaInfos { get; set; }
        public List<ReviewResponseMetaInfo> WorkItemFieldsResponseMetaInfo { get; set; }
    }
}

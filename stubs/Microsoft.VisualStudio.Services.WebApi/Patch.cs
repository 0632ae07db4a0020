// Stands in for Microsoft.VisualStudio.Services.WebApi.Patch and .Patch.Json: JSON patch documents sent to the host stand-in.
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Services.WebApi.Patch
{
    public enum Operation { Add, Remove, Replace, Move, Copy, Test }
}

namespace Microsoft.VisualStudio.Services.WebApi.Patch.Json
{
    using Microsoft.VisualStudio.Services.WebApi.Patch;
    public partial class JsonPatchOperation
    {
        public Operation Operation { get; set; }
        public string Path { get; set; }
        public string From { get; set; }
        public object Value { get; set; }
    }
    public partial class JsonPatchDocument : List<JsonPatchOperation>
    {
        public JsonPatchDocument() { }
        public JsonPatchDocument(IEnumerable<JsonPatchOperation> operations) : base(operations) { }
    }
}

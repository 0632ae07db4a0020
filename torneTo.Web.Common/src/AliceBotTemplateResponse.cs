/*
 * Describes one template response: a type, response and question string lists, a description, a
 * watermark and two mapping strings; every member is nullable and has no serialization attributes.
 */
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    public class AliceBotTemplateResponse
    {
        public string? Type { get; set; }
        public IList<string>? Responses { get; set; }
        public string? Description { get; set; }
        public string? Watermark { get; set; }
        public string? Tfswitypemapping { get; set; }
        public IList<string>? Question { get; set; }
        public string? Tfspropertymapping { get; set; }
    }
}

/*
 * Turns an XML report template into a tree of XMLStrct levels and renders JSON work item data
 * through it as HTML. ToStruct builds each level recursively from its Property, Filter and nested
 * WorkItem elements, and PropertyOptions chooses the option object for each property. GetHTML also
 * has ToStruct fill a dictionary from each level object to its CSS classes. RenderItems looks
 * classes up by that same object, so rendering needs levels built in the same call. Each public
 * method except GetError clears the shared mError field; Load and ValidateXML store a parse fault
 * there for GetError to return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace SFUtility
{
    /// <summary>
    /// The smart-report engine: reads an XML report template and renders report data (the JSON of a
    /// SmartReportDataSource: work items with workItemType, properties {name, value, isHtml} and
    /// links) as HTML; the class attributes of levels and properties go onto their HTML. Template:
    /// &lt;SmartReport isConfigLinkType="false"&gt;
    ///   &lt;WorkItem type="Requirement" linkTypes="Child,Related" testRunConfiguration="1,2" class="req"&gt;
    ///     &lt;Property refName="System.Title" label="Title" class="title"/&gt;
    ///     &lt;Property refName="Microsoft.VSTS.TCM.Steps" isIncludeParameterValues="true" .../&gt;
    ///     &lt;Property refName="iG.LinkedWorkitemType" workItemType="Bug" linkType="Related"&gt;&lt;Field refName="System.Id" label="ID"/&gt;&lt;/Property&gt;
    ///     &lt;Filter property="[System.State]" operatorType="And" operatorValue="Contains" value="Active"/&gt;
    ///     &lt;WorkItem type="Task"&gt;...&lt;/WorkItem&gt;
    ///   &lt;/WorkItem&gt;
    /// &lt;/SmartReport&gt;
    /// </summary>
    public class SmartReport
    {
        private const string CONST_ROOT = "SmartReport";
        private const string CONST_WORKITEM = "WorkItem";
        private const string CONST_PROPERTY = "Property";
        private const string CONST_FILTER = "Filter";
        private const string CONST_LINKED_WI_REF = "iG.LinkedWorkitemType";
        private const string CONST_STEPS_REF = "Microsoft.VSTS.TCM.Steps";
        private const string CONST_PARAMETERS_REF = "Microsoft.VSTS.TCM.Parameters";
        /// <summary>
        /// A level of this type catches data items whose type has no level of its own.
        /// </summary>
        private const string CONST_TYPE_ANY = "[Any]";

        private string mError = string.Empty;

        /// <summary>The fault of the last call, empty when it went well.</summary>
        public string GetError()
        {
            return mError;
        }

        /// <summary>True when the template is well-formed XML with a SmartReport root holding work item levels, each with a type.</summary>
        public bool ValidateXML(string xmlContent)
        {
            mError = string.Empty;
            try
            {
                // XDocument.Parse throws on null or malformed text; the catch below turns that
                // into the error message instead of rethrowing.
                XElement root = XDocument.Parse(xmlContent).Root;
                if (root.Name.LocalName != CONST_ROOT)
                {
                    mError = "Root element must be " + CONST_ROOT + ".";
                }
                else if (!root.Elements(CONST_WORKITEM).Any())
                {
                    // Only top-level WorkItem elements count for this check, while the type check
                    // below looks at WorkItem elements at every depth.
                    mError = "No WorkItem level defined.";
                }
                else if (root.Descendants(CONST_WORKITEM).Any(x => string.IsNullOrWhiteSpace((string)x.Attribute("type"))))
                {
                    mError = "A WorkItem level has no type.";
                }
            }
            catch (Exception ex)
            {
                mError = ex.Message;
            }
            // Valid exactly when none of the checks left a message.
            return mError.Length == 0;
        }

        /// <summary>The work item levels of the template as a tree.</summary>
        public IList<XMLStrct> getXMLWorkitems(string xmlContent)
        {
            mError = string.Empty;
            XElement root = Load(xmlContent);
            // The flag is on only for "true" in any case; an absent attribute or any other value
            // means false.
            bool isConfigLinkType = string.Equals((string)root.Attribute("isConfigLinkType"), "true", StringComparison.OrdinalIgnoreCase);
            return root.Elements(CONST_WORKITEM).Select(x => ToStruct(x, isConfigLinkType)).ToList();
        }

        /// <summary>The distinct CSS classes the template names.</summary>
        public List<string> getUniqueCssList(string xmlContent)
        {
            mError = string.Empty;
            // Includes the root's own class. Each attribute is split on spaces and duplicates are
            // dropped ignoring case, keeping the first spelling: class="req  Title" then
            // class="title" gives ["req", "Title"].
            return Load(xmlContent).DescendantsAndSelf().Select(x => (string)x.Attribute("class"))
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .SelectMany(x => x.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public string GetHTML(string xmlContent, string smartReportData, string cssContent)
        {
            return GetHTML(xmlContent, smartReportData, cssContent, false);
        }

        /// <summary>Renders the data with the template; onlyBodyHtml gives the body's content without the html, head and style.</summary>
        public string GetHTML(string xmlContent, string smartReportData, string cssContent, bool onlyBodyHtml)
        {
            mError = string.Empty;
            XElement root = Load(xmlContent);
            Dictionary<XMLStrct, string[]> classes = new Dictionary<XMLStrct, string[]>();
            bool isConfigLinkType = string.Equals((string)root.Attribute("isConfigLinkType"), "true", StringComparison.OrdinalIgnoreCase);
            List<XMLStrct> levels = root.Elements(CONST_WORKITEM).Select(x => ToStruct(x, isConfigLinkType, classes)).ToList();
            // Null or empty data renders no items; text that is not a JSON array makes
            // JArray.Parse throw, without setting mError.
            JArray data = string.IsNullOrEmpty(smartReportData) ? new JArray() : JArray.Parse(smartReportData);
            StringBuilder body = new StringBuilder();
            // Top-level items are rendered at depth 1, which becomes the sr-level1 class.
            RenderItems(body, data, levels, 1, classes);
            if (onlyBodyHtml)
            {
                return body.ToString();
            }
            // The work items sit in one div under the body, as the Word export's chunker reads them.
            return "<html><head><meta charset=\"utf-8\"/><style>" + cssContent + "</style></head><body><div>" + body + "</div></body></html>";
        }

        private XElement Load(string xmlContent)
        {
            try
            {
                return XDocument.Parse(xmlContent).Root;
            }
            catch (Exception ex)
            {
                // The message is kept for GetError and the exception rethrown, so callers fail
                // instead of working on a null root.
                mError = ex.Message;
                throw;
            }
        }

        /// <summary>classes (when given) gets the CSS classes of the level and of each of its properties, in order.</summary>
        private static XMLStrct ToStruct(XElement level, bool isConfigLinkType, Dictionary<XMLStrct, string[]> classes = null)
        {
            // linkTypes is split on commas with blanks trimmed out: "Child, ,Related" gives
            // ["Child", "Related"], and no attribute gives null.
            XMLStrct item = new XMLStrct
            {
                workItemType = (string)level.Attribute("type"),
                testRunConfiguration = (string)level.Attribute("testRunConfiguration"),
                isConfigLinkType = isConfigLinkType,
                linkTypes = ((string)level.Attribute("linkTypes"))?.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList()
            };
            // A list left empty, as from linkTypes=" , ", becomes null like a missing attribute.
            if (item.linkTypes != null && item.linkTypes.Count == 0)
            {
                item.linkTypes = null;
            }
            foreach (XElement property in level.Elements(CONST_PROPERTY))
            {
                string refName = (string)property.Attribute("refName");
                item.properties.Add(Tuple.Create(refName, PropertyOptions(refName, property)));
            }
            foreach (XElement filter in level.Elements(CONST_FILTER))
            {
                string key = (string)filter.Attribute("property");
                // Filters naming the same property share one list in document order.
                if (!item.filter.ContainsKey(key))
                {
                    item.filter[key] = new List<Filter>();
                }
                // Missing attributes fall back to And, Contains and an empty value.
                item.filter[key].Add(new Filter
                {
                    operatorType = (string)filter.Attribute("operatorType") ?? nameof(OperatorType.And),
                    operatorValue = (string)filter.Attribute("operatorValue") ?? nameof(OperatorValue.Contains),
                    propertyValue = (string)filter.Attribute("value") ?? string.Empty
                });
            }
            // Child levels are built with the same dictionary, so nested levels get their classes
            // too.
            item.links = level.Elements(CONST_WORKITEM).Select(x => ToStruct(x, isConfigLinkType, classes)).ToList();
            if (classes != null)
            {
                // Index 0 holds the level's class and index i + 1 the class of property i. Both
                // come from the same Property elements in the same order, which RenderItems relies
                // on. A missing class stays null and renders as nothing.
                classes[item] = new[] { (string)level.Attribute("class") }.Concat(level.Elements(CONST_PROPERTY).Select(x => (string)x.Attribute("class"))).ToArray();
            }
            return item;
        }

        private static object PropertyOptions(string refName, XElement property)
        {
            // An option flag is set only when its attribute is "true" in any case.
            Func<string, bool> flag = name => string.Equals((string)property.Attribute(name), "true", StringComparison.OrdinalIgnoreCase);
            // Reference names are matched ignoring case; any other property, including one without
            // a refName, gets a plain label.
            if (string.Equals(refName, CONST_STEPS_REF, StringComparison.OrdinalIgnoreCase))
            {
                return new smartReportStepsDetail
                {
                    isIncludeParameterValues = flag("isIncludeParameterValues"),
                    isPreviewAttachment = flag("isPreviewAttachment"),
                    isIncludeSubSharedSteps = flag("isIncludeSubSharedSteps"),
                    isIncludeSharedParameters = flag("isIncludeSharedParameters")
                };
            }
            if (string.Equals(refName, CONST_PARAMETERS_REF, StringComparison.OrdinalIgnoreCase))
            {
                return new smartReportParametersDetail { isIncludeSharedParameters = flag("isIncludeSharedParameters") };
            }
            if (string.Equals(refName, CONST_LINKED_WI_REF, StringComparison.OrdinalIgnoreCase))
            {
                smartReportLinkedWorkitem linked = new smartReportLinkedWorkitem
                {
                    workItemType = (string)property.Attribute("workItemType"),
                    linkType = (string)property.Attribute("linkType")
                };
                foreach (XElement field in property.Elements("Field"))
                {
                    // Each Field is keyed by its refName, and a repeated refName keeps its last
                    // label; a Field without a label shows its refName.
                    linked.properties[(string)field.Attribute("refName")] = (string)field.Attribute("label") ?? (string)field.Attribute("refName");
                }
                return linked;
            }
            // Plain properties carry their label, or the refName when no label is set.
            return (string)property.Attribute("label") ?? refName;
        }

        /// <summary>Each data item is rendered with the template level of its type (or [Any]); its links with that level's child levels.
        /// Each item stands between an empty div.wiStart and div.wiEnd, the markers the Word export cuts its chunks at.</summary>
        private static void RenderItems(StringBuilder html, JArray items, List<XMLStrct> levels, int depth, Dictionary<XMLStrct, string[]> classes)
        {
            // Entries that are not JSON objects are skipped.
            foreach (JObject item in items.OfType<JObject>())
            {
                string type = (string)Get(item, "workItemType");
                // A level whose type equals the item's type ignoring case wins; otherwise the
                // first [Any] level is used.
                XMLStrct level = levels.FirstOrDefault(x => string.Equals(x.workItemType, type, StringComparison.OrdinalIgnoreCase))
                    ?? levels.FirstOrDefault(x => string.Equals(x.workItemType, CONST_TYPE_ANY, StringComparison.OrdinalIgnoreCase));
                // An item with no matching level is left out together with all its links.
                if (level == null)
                {
                    continue;
                }
                // The lookup finds the key because levels and classes were built together by
                // ToStruct in GetHTML.
                string[] levelClasses = classes[level];
                // A missing or null workItemId renders as 0; the type and class are HTML-encoded.
                html.AppendFormat("<div class=\"wiStart\"></div><div class=\"sr-workitem sr-level{0} {3}\" data-type=\"{1}\" data-id=\"{2}\">", depth, WebUtility.HtmlEncode(type), (int?)Get(item, "workItemId") ?? 0, WebUtility.HtmlEncode(levelClasses[0]));
                JArray properties = Get(item, "properties") as JArray ?? new JArray();
                // Properties follow the template's order, not the data's, and the loop index also
                // selects the property's class.
                for (int index = 0; index < level.properties.Count; index++)
                {
                    Tuple<string, object> property = level.properties[index];
                    // The first data property whose name matches the reference name ignoring case
                    // supplies the value.
                    JObject pair = properties.OfType<JObject>().FirstOrDefault(x => string.Equals((string)Get(x, "name"), property.Item1, StringComparison.OrdinalIgnoreCase));
                    if (pair == null)
                    {
                        // Template properties missing from the data produce no markup at all, not
                        // an empty label.
                        continue;
                    }
                    string value = (string)Get(pair, "value") ?? string.Empty;
                    // Values flagged isHtml go in as they are; others are encoded, so "a<b"
                    // becomes "a&lt;b".
                    bool isHtml = (bool?)Get(pair, "isHtml") ?? false;
                    // Steps, parameters and linked work item properties hold option objects rather
                    // than a label, so they are labelled with their reference name.
                    string label = property.Item2 as string ?? property.Item1;
                    html.AppendFormat("<div class=\"sr-property {3}\" data-ref=\"{0}\"><span class=\"sr-label\">{1}</span><div class=\"sr-value\">{2}</div></div>",
                        WebUtility.HtmlEncode(property.Item1), WebUtility.HtmlEncode(label), isHtml ? value : WebUtility.HtmlEncode(value), WebUtility.HtmlEncode(levelClasses[index + 1]));
                }
                // Linked items render inside this item's div, one depth deeper, with this level's
                // child levels.
                if (Get(item, "links") is JArray links && links.Count > 0)
                {
                    RenderItems(html, links, level.links, depth + 1, classes);
                }
                // Closes the item's div before its end marker, so the markers of nested items fall
                // inside their parent's.
                html.Append("</div><div class=\"wiEnd\"></div>");
            }
        }

        private static JToken Get(JObject item, string name)
        {
            // Names are matched ignoring case, and an explicit JSON null counts as absent so the
            // callers' casts fall back to their defaults.
            JToken token = item.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return token == null || token.Type == JTokenType.Null ? null : token;
        }
    }
}

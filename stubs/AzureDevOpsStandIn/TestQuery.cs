// Stand-in for the Azure DevOps / TFS host: the test management query language ("SELECT * FROM TestResult WHERE
// TestCaseId IN (1, 2) AND SuiteId = 3 GROUP BY [TestPointId] ORDER BY [TestRunId] DESC") over the store's test records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AzureDevOpsStandIn
{
    public partial class HostStore
    {
        /// <summary>Query field names that differ from the record's member names.</summary>
        static readonly Dictionary<string, string> TestAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["TestPointId"] = "PointId", ["TestRunId"] = "RunId", ["TestPlanId"] = "PlanId", ["TestSuiteId"] = "SuiteId", ["ConfigurationName"] = "Name",
            ["TestResultId"] = "Id", ["PlanName"] = "Name", ["SuiteName"] = "Name", ["RunName"] = "Name", ["Title"] = "Name",
        };

        static object Member<T>(T r, string name)
        {
            if (TestAliases.TryGetValue(name, out var a) && typeof(T).GetField(a) != null) name = a;
            if (typeof(T) == typeof(TestPlanRecord) && name.Equals("PlanId", StringComparison.OrdinalIgnoreCase)) name = "Id";
            if (typeof(T) == typeof(TestSuiteRecord) && name.Equals("SuiteId", StringComparison.OrdinalIgnoreCase)) name = "Id";
            if (typeof(T) == typeof(TestRunRecord) && name.Equals("RunId", StringComparison.OrdinalIgnoreCase)) name = "Id";
            if (typeof(T) == typeof(TestPointRecord) && name.Equals("PointId", StringComparison.OrdinalIgnoreCase)) name = "Id";
            var f = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // A field that exists but holds null, such as an unset Comment or Owner, throws the
            // same invalid-field error as an unknown name, unlike the service, which does not
            // reject a known field for being unset.
            return f?.GetValue(r) ?? throw new ArgumentException("TF200008: Invalid field " + name + " in the test query.");
        }

        static bool Same(object have, string want) =>
            have is int i ? int.TryParse(want, out var n) && i == n : string.Equals(Convert.ToString(have, CultureInfo.InvariantCulture), want, StringComparison.OrdinalIgnoreCase);

        /// <summary>Filters, groups and orders records by a test query; conditions are joined by AND.</summary>
        public List<T> QueryTestRecords<T>(IEnumerable<T> records, string query)
        {
            var m = Regex.Match(query, @"\bwhere\b(?<w>.*?)(?=\bgroup\s+by\b|\border\s+by\b|$)|$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var list = records.ToList();
            if (m.Groups["w"].Success)
                foreach (var cond in Regex.Split(m.Groups["w"].Value, @"\band\b", RegexOptions.IgnoreCase).Select(c => c.Trim().Trim('(', ')').Trim()).Where(c => c.Length > 0))
                {
                    var c = Regex.Match(cond, @"^\[?(?<f>\w+)\]?\s*(?<not>not\s+)?(?<op>in|=|<>|>=|<=|>|<)\s*(?<v>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (!c.Success) throw new ArgumentException("TF200008: Invalid test query condition " + cond + ".");
                    var values = c.Groups["v"].Value.Trim().Trim('(', ')').Split(',').Select(v => v.Trim().Trim('\'')).ToList();
                    var op = c.Groups["op"].Value.ToLowerInvariant(); var not = c.Groups["not"].Success;
                    list = list.Where(r =>
                    {
                        var have = Member(r, c.Groups["f"].Value);
                        if (op == "in" || op == "=") return not ^ values.Any(v => Same(have, v));
                        if (op == "<>") return !Same(have, values[0]);
                        var cmp = have is int i ? i.CompareTo(int.Parse(values[0])) : have is DateTime d ? d.CompareTo(DateTime.Parse(values[0], CultureInfo.InvariantCulture)) : string.Compare(Convert.ToString(have), values[0], StringComparison.OrdinalIgnoreCase);
                        return op == ">" ? cmp > 0 : op == "<" ? cmp < 0 : op == ">=" ? cmp >= 0 : cmp <= 0;
                    }).ToList();
                }
            var order = Regex.Match(query, @"\border\s+by\b(?<o>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (order.Success)
            {
                IOrderedEnumerable<T> o = null;
                foreach (var part in order.Groups["o"].Value.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
                {
                    var pm = Regex.Match(part, @"^\[?(?<f>\w+)\]?\s*(?<d>desc|asc)?", RegexOptions.IgnoreCase);
                    var f = pm.Groups["f"].Value; var desc = pm.Groups["d"].Value.Equals("desc", StringComparison.OrdinalIgnoreCase);
                    Func<T, object> key = r => Member(r, f);
                    o = o == null ? (desc ? list.OrderByDescending(key) : list.OrderBy(key)) : (desc ? o.ThenByDescending(key) : o.ThenBy(key));
                }
                if (o != null) list = o.ToList();
            }
            var group = Regex.Match(query, @"\bgroup\s+by\s+\[?(?<g>\w+)\]?", RegexOptions.IgnoreCase);
            if (group.Success) list = list.GroupBy(r => Member(r, group.Groups["g"].Value)).Select(g => g.First()).ToList();
            return list;
        }
    }
}

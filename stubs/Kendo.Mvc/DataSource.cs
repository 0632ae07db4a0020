// Stands in for Kendo UI for ASP.NET MVC (Kendo.Mvc.dll), server side of the grids: the DataSourceRequest that
// the [DataSourceRequest] binder reads from the grid's query (page, pageSize, sort, filter), and
// ToDataSourceResult, which filters, sorts and pages a collection and counts the filtered rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Kendo.Mvc.UI;

namespace Kendo.Mvc
{
    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public enum FilterCompositionLogicalOperator { And, Or }

    public interface IFilterDescriptor { bool Matches(object item); }

    public class FilterDescriptor : IFilterDescriptor
    {
        public string Member { get; set; }
        public string Operator { get; set; }
        public object Value { get; set; }

        public bool Matches(object item)
        {
            object v = DataSourceMember.Get(item, Member);
            string op = Operator.ToLowerInvariant();
            if (op == "isnull") return v == null;
            if (op == "isnotnull") return v != null;
            if (op == "isempty") return v as string == "";
            if (op == "isnotempty") return !(v as string == "");
            if (op == "contains" || op == "doesnotcontain" || op == "startswith" || op == "endswith")
            {
                string s = Convert.ToString(v, CultureInfo.InvariantCulture) ?? "", f = Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "";
                var c = StringComparison.OrdinalIgnoreCase;
                return op == "contains" ? s.IndexOf(f, c) >= 0 : op == "doesnotcontain" ? s.IndexOf(f, c) < 0
                    : op == "startswith" ? s.StartsWith(f, c) : s.EndsWith(f, c);
            }
            int cmp = DataSourceMember.Compare(v, Value);
            switch (op)
            {
                case "eq": return cmp == 0;
                case "neq": return cmp != 0;
                case "lt": return cmp < 0;
                case "lte": return cmp <= 0;
                case "gt": return cmp > 0;
                case "gte": return cmp >= 0;
                default: throw new NotSupportedException("Filter operator " + Operator);
            }
        }
    }

    public class CompositeFilterDescriptor : IFilterDescriptor
    {
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }
        public IList<IFilterDescriptor> FilterDescriptors { get; } = new List<IFilterDescriptor>();
        public bool Matches(object item)
        {
            return LogicalOperator == FilterCompositionLogicalOperator.And
                ? FilterDescriptors.All(f => f.Matches(item)) : FilterDescriptors.Any(f => f.Matches(item));
        }
    }

    internal static class DataSourceMember
    {
        public static object Get(object item, string member)
        {
            foreach (var part in member.Split('.'))
            {
                if (item == null) return null;
                var dict = item as IDictionary;
                if (dict != null) { item = dict[part]; continue; }
                var prop = item.GetType().GetProperty(part);
                if (prop == null) throw new ArgumentException("No property " + part + " on " + item.GetType().Name);
                item = prop.GetValue(item, null);
            }
            return item;
        }

        /// <summary>Compares a value with a filter value, converting the filter value to the value's type.</summary>
        public static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a.GetType() != b.GetType())
            {
                var t = Nullable.GetUnderlyingType(a.GetType()) ?? a.GetType();
                try { b = t.IsEnum ? Enum.Parse(t, b.ToString(), true) : t == typeof(Guid) ? Guid.Parse(b.ToString()) : Convert.ChangeType(b, t, CultureInfo.InvariantCulture); }
                catch (Exception) { a = a.ToString(); b = b.ToString(); }
            }
            return a is string ? string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase) : Comparer.Default.Compare(a, b);
        }
    }
}

namespace Kendo.Mvc.UI
{
    /// <summary>
    /// This request has no Groups or Aggregates, unlike Kendo's DataSourceRequest, and the binder
    /// below reads only page, pageSize, sort and filter, so grouping and aggregate values from the
    /// grid go unread.
    /// </summary>
    public class DataSourceRequest
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; }
        public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();
        public IList<IFilterDescriptor> Filters { get; set; } = new List<IFilterDescriptor>();
    }

    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
        public object AggregateResults { get; set; }
        public object Errors { get; set; }
    }

    /// <summary>Binds a DataSourceRequest from the grid's query or form: page, pageSize, sort ("a-asc~b-desc"),
    /// filter ("(a~eq~'x'~or~b~gt~2)~and~c~contains~'y'").</summary>
    public class DataSourceRequestAttribute : CustomModelBinderAttribute
    {
        public override IModelBinder GetBinder() { return new DataSourceRequestModelBinder(); }
    }

    public class DataSourceRequestModelBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            Func<string, string> get = key =>
            {
                var r = bindingContext.ValueProvider.GetValue(key);
                return r == null ? null : r.AttemptedValue;
            };
            var request = new DataSourceRequest();
            int n;
            if (int.TryParse(get("page"), out n)) request.Page = n;
            if (int.TryParse(get("pageSize"), out n)) request.PageSize = n;
            request.Sorts = ParseSorts(get("sort"));
            var filter = ParseFilter(get("filter"));
            if (filter != null) request.Filters.Add(filter);
            return request;
        }

        public static IList<SortDescriptor> ParseSorts(string text)
        {
            return (text ?? "").Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
            {
                int i = s.LastIndexOf('-');
                bool desc = i > 0 && s.Substring(i + 1) == "desc";
                return new SortDescriptor { Member = i > 0 ? s.Substring(0, i) : s, SortDirection = desc ? ListSortDirection.Descending : ListSortDirection.Ascending };
            }).ToList();
        }

        public static IFilterDescriptor ParseFilter(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            int pos = 0;
            return ParseOr(text, ref pos);
        }

        private static IFilterDescriptor ParseOr(string s, ref int pos)
        {
            var left = ParseTerm(s, ref pos);
            while (pos < s.Length && s[pos] == '~')
            {
                int end = s.IndexOf('~', pos + 1);
                var op = s.Substring(pos + 1, end - pos - 1) == "or" ? FilterCompositionLogicalOperator.Or : FilterCompositionLogicalOperator.And;
                pos = end + 1;
                var composite = new CompositeFilterDescriptor { LogicalOperator = op };
                composite.FilterDescriptors.Add(left);
                composite.FilterDescriptors.Add(ParseTerm(s, ref pos));
                left = composite;
            }
            return left;
        }

        private static IFilterDescriptor ParseTerm(string s, ref int pos)
        {
            if (s[pos] == '(')
            {
                pos++;
                var inner = ParseOr(s, ref pos);
                pos++; // ')'
                return inner;
            }
            string member = Token(s, ref pos); pos++;
            string op = Token(s, ref pos);
            object value = null;
            if (op != "isnull" && op != "isnotnull" && op != "isempty" && op != "isnotempty")
            {
                pos++;
                value = Value(s, ref pos);
            }
            return new FilterDescriptor { Member = member, Operator = op, Value = value };
        }

        private static string Token(string s, ref int pos)
        {
            int start = pos;
            while (pos < s.Length && s[pos] != '~' && s[pos] != ')') pos++;
            return s.Substring(start, pos - start);
        }

        private static object Value(string s, ref int pos)
        {
            bool date = s.IndexOf("datetime'", pos, StringComparison.Ordinal) == pos;
            if (date) pos += 8;
            if (s[pos] == '\'')
            {
                var sb = new System.Text.StringBuilder();
                for (pos++; pos < s.Length; pos++)
                {
                    if (s[pos] == '\'' && pos + 1 < s.Length && s[pos + 1] == '\'') { sb.Append('\''); pos++; }
                    else if (s[pos] == '\'') { pos++; break; }
                    else sb.Append(s[pos]);
                }
                return date ? DateTime.Parse(sb.ToString(), CultureInfo.InvariantCulture) : sb.ToString();
            }
            string t = Token(s, ref pos);
            decimal d; bool b;
            if (bool.TryParse(t, out b)) return b;
            if (decimal.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            return t == "null" ? null : t;
        }
    }
}

namespace Kendo.Mvc.Extensions
{
    public static class QueryableExtensions
    {
        public static DataSourceResult ToDataSourceResult(this IEnumerable enumerable, DataSourceRequest request)
        {
            // Filtering, sorting and paging all run in memory over the enumerated items, even when
            // the source is an IQueryable, for which Kendo builds an expression for the query
            // provider. No grouping or aggregation is done, so AggregateResults stays null.
            IEnumerable<object> rows = (enumerable ?? new object[0]).Cast<object>();
            foreach (var f in request.Filters) rows = rows.Where(f.Matches);
            var list = rows.ToList();
            IEnumerable<object> sorted = list;
            IOrderedEnumerable<object> ordered = null;
            foreach (var s in request.Sorts)
            {
                Func<object, object> key = o => DataSourceMember.Get(o, s.Member);
                var cmp = Comparer<object>.Create(DataSourceMember.Compare);
                bool desc = s.SortDirection == ListSortDirection.Descending;
                ordered = ordered == null ? (desc ? list.OrderByDescending(key, cmp) : list.OrderBy(key, cmp))
                    : (desc ? ordered.ThenByDescending(key, cmp) : ordered.ThenBy(key, cmp));
            }
            if (ordered != null) sorted = ordered;
            if (request.PageSize > 0) sorted = sorted.Skip((Math.Max(request.Page, 1) - 1) * request.PageSize).Take(request.PageSize);
            return new DataSourceResult { Data = sorted.ToList(), Total = list.Count };
        }

        /// <summary>The model-state errors by key, as the grid's error event reads them.</summary>
        public static object ToDataSourceResult(this ModelStateDictionary modelState)
        {
            var errors = modelState.Where(kv => kv.Value.Errors.Count > 0)
                .ToDictionary(kv => kv.Key, kv => (object)new { errors = kv.Value.Errors.Select(e => e.ErrorMessage).ToArray() });
            return new DataSourceResult { Errors = errors };
        }
    }
}

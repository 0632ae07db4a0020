// Stand-in for the Azure DevOps / TFS host: parses and evaluates WIQL against the store (FROM WorkItems and
// FROM WorkItemLinks; WHERE with AND/OR/NOT, = <> < > <= >=, [NOT] IN, IN GROUP, UNDER, CONTAINS [WORDS], EVER;
// @project, @me, @today; ORDER BY; ASOF; MODE (MustContain, MayContain, DoesNotContain, Recursive)).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace AzureDevOpsStandIn
{
    /// <summary>One row of a link query: a root has SourceId 0 and no link type.</summary>
    public partial class WiqlLink { public int SourceId; public int TargetId; public string LinkType; }

    public partial class WiqlResult
    {
        public bool IsLinkQuery; public string Mode = "MustContain"; public DateTime? AsOf;
        public List<string> Columns = new List<string>();
        public List<(string Field, bool Desc)> SortColumns = new List<(string, bool)>();
        public List<int> Ids = new List<int>();
        public List<WiqlLink> Links = new List<WiqlLink>();
    }

    public partial class WiqlException : Exception { public WiqlException(string m) : base("TF51005: The query references a field that does not exist or is not valid. " + m) { } }

    /// <summary>A parsed query; Run evaluates it against a store.</summary>
    public partial class WiqlQuery
    {
        abstract class Node { }
        class Bin : Node { public string Op; public Node L, R; }
        class Not : Node { public Node N; }
        class Cond : Node { public string Prefix, Field, Op; public bool Negate; public List<object> Values = new List<object>(); public string ValueField; }

        public string Text; public bool IsLinkQuery; public List<string> Columns = new List<string>();
        public List<(string Prefix, string Field, bool Desc)> Order = new List<(string, string, bool)>();
        public DateTime? AsOf; public string Mode = "MustContain";
        Node where;
        List<string> tok; int pos;

        public static WiqlQuery Parse(string wiql, IDictionary<string, object> macros = null)
        {
            var q = new WiqlQuery { Text = wiql, tok = Tokenize(wiql) };
            q.macros = new Dictionary<string, object>(macros ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            q.ParseQuery();
            return q;
        }
        IDictionary<string, object> macros;

        static List<string> Tokenize(string s)
        {
            var t = new List<string>(); int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '[') { int j = s.IndexOf(']', i); if (j < 0) throw new WiqlException("Missing ]"); t.Add(s.Substring(i, j - i + 1)); i = j + 1; continue; }
                if (c == '\'' || c == '"')
                {
                    var b = new StringBuilder("'"); i++;
                    while (i < s.Length) { if (s[i] == c) { if (i + 1 < s.Length && s[i + 1] == c) { b.Append(c); i += 2; continue; } break; } b.Append(s[i++]); }
                    i++; t.Add(b.ToString()); continue;
                }
                if ("<>!=".IndexOf(c) >= 0) { int j = i + 1; while (j < s.Length && "<>=".IndexOf(s[j]) >= 0) j++; t.Add(s.Substring(i, j - i)); i = j; continue; }
                if ("(),.+-".IndexOf(c) >= 0 && !(c == '-' && i + 1 < s.Length && char.IsDigit(s[i + 1]) && t.Count > 0 && (t[t.Count - 1] == "," || t[t.Count - 1] == "(" || IsOp(t[t.Count - 1])))) { t.Add(c.ToString()); i++; continue; }
                int k = i + 1;
                while (k < s.Length && !char.IsWhiteSpace(s[k]) && "[]'\"(),<>=!+".IndexOf(s[k]) < 0 && !(s[k] == '.' && !char.IsDigit(s[i]) && s[i] != '@') && !(s[k] == '-' && s[i] == '@')) k++;
                t.Add(s.Substring(i, k - i)); i = k;
            }
            return t;
        }
        static bool IsOp(string t) => t == "=" || t == "<>" || t == "!=" || t == "<" || t == ">" || t == "<=" || t == ">=";

        string Peek(int o = 0) => pos + o < tok.Count ? tok[pos + o] : null;
        bool Is(string kw, int o = 0) => string.Equals(Peek(o), kw, StringComparison.OrdinalIgnoreCase);
        bool Accept(string kw) { if (Is(kw)) { pos++; return true; } return false; }
        string Next() => pos < tok.Count ? tok[pos++] : throw new WiqlException("Unexpected end of query");
        void Expect(string kw) { if (!Accept(kw)) throw new WiqlException("Expected " + kw + " near " + Peek()); }
        static string Unbracket(string t) => t.StartsWith("[") ? t.Substring(1, t.Length - 2) : t;

        void ParseQuery()
        {
            Expect("SELECT");
            while (!Is("FROM")) { var c = Next(); if (c != ",") Columns.Add(Unbracket(c)); }
            Expect("FROM");
            var src = Next().ToLowerInvariant();
            if (!src.StartsWith("workitem")) throw new WiqlException("FROM " + src);
            IsLinkQuery = src.Contains("link");
            while (Peek() != null)
            {
                if (Accept("WHERE")) where = ParseOr();
                else if (Accept("ORDER")) { Expect("BY"); do { var (p, f) = FieldRef(); bool d = Accept("DESC"); if (!d) Accept("ASC"); Order.Add((p, f, d)); } while (Accept(",")); }
                else if (Accept("ASOF")) AsOf = ToDate(Value());
                else if (Accept("MODE")) { Expect("("); Mode = Next(); while (Accept(",")) Next(); Expect(")"); }
                else throw new WiqlException("Unexpected " + Peek());
            }
        }

        Node ParseOr() { var l = ParseAnd(); while (Accept("OR")) l = new Bin { Op = "OR", L = l, R = ParseAnd() }; return l; }
        Node ParseAnd() { var l = ParseNot(); while (Accept("AND")) l = new Bin { Op = "AND", L = l, R = ParseNot() }; return l; }
        Node ParseNot()
        {
            if (Accept("NOT")) return new Not { N = ParseNot() };
            if (Accept("(")) { var n = ParseOr(); Expect(")"); return n; }
            return ParseCond();
        }
        (string, string) FieldRef()
        {
            var a = Unbracket(Next());
            if (Peek() == "." && (a.Equals("Source", StringComparison.OrdinalIgnoreCase) || a.Equals("Target", StringComparison.OrdinalIgnoreCase))) { pos++; return (a, Unbracket(Next())); }
            if (a.StartsWith("Source.", StringComparison.OrdinalIgnoreCase) || a.StartsWith("Target.", StringComparison.OrdinalIgnoreCase)) return (a.Substring(0, 6), a.Substring(7));
            return ("", a);
        }
        Node ParseCond()
        {
            var (p, f) = FieldRef();
            var c = new Cond { Prefix = p, Field = f };
            if (Accept("NOT")) c.Negate = true;
            var op = Next();
            if (op.Equals("IN", StringComparison.OrdinalIgnoreCase))
            {
                if (Accept("GROUP")) { c.Op = "GROUP"; c.Values.Add(Value()); }
                else { c.Op = "IN"; Expect("("); if (!Is(")")) do c.Values.Add(Value()); while (Accept(",")); Expect(")"); }
            }
            else if (op.Equals("CONTAINS", StringComparison.OrdinalIgnoreCase)) { Accept("WORDS"); c.Op = "CONTAINS"; c.Values.Add(Value()); }
            else if (op.Equals("UNDER", StringComparison.OrdinalIgnoreCase) || op.Equals("EVER", StringComparison.OrdinalIgnoreCase)) { c.Op = op.ToUpperInvariant(); c.Values.Add(Value()); }
            else if (IsOp(op)) { c.Op = op == "!=" ? "<>" : op; if (Peek() != null && Peek().StartsWith("[")) c.ValueField = FieldRef().Item2; else c.Values.Add(Value()); }
            else throw new WiqlException("Unknown operator " + op);
            return c;
        }
        object Value()
        {
            var t = Next();
            object v;
            if (t.StartsWith("'")) v = t.Substring(1);
            else if (t.StartsWith("@"))
            {
                var name = t.Substring(1);
                // Only the macros passed in and @today are known here, and any other macro, such
                // as @StartOfDay, throws. The host accepts those date macros.
                v = macros.TryGetValue(name, out var m) ? m : name.Equals("today", StringComparison.OrdinalIgnoreCase) ? (object)DateTime.UtcNow.Date : throw new WiqlException("Unknown macro " + t);
                if ((Is("+") || Is("-")) && Peek(1) != null && double.TryParse(Peek(1), NumberStyles.Any, CultureInfo.InvariantCulture, out var n))
                { var sign = Next() == "-" ? -1 : 1; Next(); v = v is DateTime dt ? dt.AddDays(sign * n) : Convert.ToDouble(v) + sign * n; }
            }
            else if (double.TryParse(t, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)) v = d;
            else v = t;
            return v;
        }
        static DateTime ToDate(object v) => v is DateTime d ? d : DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        // ---- evaluation ----
        HostStore store; DateTime? asOf;

        /// <summary>Runs the query. <paramref name="asOf"/> overrides the query's own ASOF when given.</summary>
        public WiqlResult Run(HostStore s, DateTime? asOf = null)
        {
            store = s; this.asOf = asOf ?? AsOf;
            var res = new WiqlResult { IsLinkQuery = IsLinkQuery, Mode = Mode, AsOf = this.asOf, Columns = Columns.ToList(), SortColumns = Order.Select(o => (o.Field, o.Desc)).ToList() };
            lock (s)
            {
                var items = s.WorkItems.Where(w => !w.Deleted).Select(w => (w, r: w.AsOf(this.asOf))).Where(x => x.r != null).ToDictionary(x => x.w.Id, x => x);
                if (!IsLinkQuery)
                {
                    // A flat query returns every matching item here, with no cap. The host refuses
                    // a WIQL query whose result exceeds 20000 work items.
                    res.Ids = Sort(items.Values.Where(x => Eval(where, x.w, x.r, null, null, null) != false).ToList()).Select(x => x.w.Id).ToList();
                    return res;
                }
                var roots = Sort(items.Values.Where(x => Eval(where, x.w, x.r, null, null, null) != false).ToList());
                var recursive = Mode.Equals("Recursive", StringComparison.OrdinalIgnoreCase);
                foreach (var root in roots)
                {
                    var links = new List<WiqlLink>();
                    var seen = new HashSet<int> { root.w.Id };
                    void Walk((WorkItemRecord w, RevisionRecord r) src, int depth)
                    {
                        var targets = new List<((WorkItemRecord w, RevisionRecord r) t, string rel)>();
                        foreach (var rel in src.r.Relations.Where(x => x.TargetId != 0 && items.ContainsKey(x.TargetId)))
                        {
                            var t = items[rel.TargetId];
                            // below the roots the source conditions are unknown (null), so only a false result drops a link
                            if (Eval(where, src.w, depth == 0 ? src.r : null, t.w, t.r, rel.Rel) != false) targets.Add((t, rel.Rel));
                        }
                        foreach (var (t, rel) in targets)
                        {
                            if (recursive && !seen.Add(t.w.Id)) continue;
                            links.Add(new WiqlLink { SourceId = src.w.Id, TargetId = t.w.Id, LinkType = rel });
                            if (recursive) Walk(t, depth + 1);
                        }
                    }
                    Walk(root, 0);
                    var mode = Mode.ToLowerInvariant();
                    if (mode == "mustcontain" && links.Count == 0) continue;
                    if (mode == "doesnotcontain") { if (links.Count > 0) continue; links.Clear(); }
                    res.Links.Add(new WiqlLink { TargetId = root.w.Id });
                    res.Links.AddRange(links);
                }
                return res;
            }
        }

        List<(WorkItemRecord w, RevisionRecord r)> Sort(List<(WorkItemRecord w, RevisionRecord r)> l)
        {
            IOrderedEnumerable<(WorkItemRecord w, RevisionRecord r)> o = null;
            foreach (var (_, f, d) in Order)
            {
                Func<(WorkItemRecord w, RevisionRecord r), object> key = x => Sortable(x.r[f]);
                o = o == null ? (d ? l.OrderByDescending(key, Cmp.I) : l.OrderBy(key, Cmp.I)) : (d ? o.ThenByDescending(key, Cmp.I) : o.ThenBy(key, Cmp.I));
            }
            return (o ?? l.OrderBy(x => x.w.Id)).ToList();
        }
        static object Sortable(object v) => v is long || v is int || v is double ? Convert.ToDouble(v) : v;
        class Cmp : IComparer<object>
        {
            public static readonly Cmp I = new Cmp();
            public int Compare(object a, object b)
            {
                if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
                if (a is double x && b is double y) return x.CompareTo(y);
                if (a is DateTime p && b is DateTime q) return p.CompareTo(q);
                return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Three-valued: null where the condition names a side (source, target, link) that isn't given.</summary>
        bool? Eval(Node n, WorkItemRecord sw, RevisionRecord s, WorkItemRecord tw, RevisionRecord t, string rel)
        {
            switch (n)
            {
                case null: return true;
                case Not x: return !Eval(x.N, sw, s, tw, t, rel);
                case Bin b:
                    var l = Eval(b.L, sw, s, tw, t, rel); var r = Eval(b.R, sw, s, tw, t, rel);
                    if (b.Op == "AND") return l == false || r == false ? false : l == null || r == null ? null : true;
                    return l == true || r == true ? true : l == null || r == null ? null : false;
                case Cond c:
                    if (IsLinkQuery && c.Field.Equals("System.Links.LinkType", StringComparison.OrdinalIgnoreCase))
                        return rel == null ? null : c.Negate ^ c.Values.Any(v => LinkMatches(rel, Convert.ToString(v)));
                    var target = IsLinkQuery && c.Prefix.Equals("Target", StringComparison.OrdinalIgnoreCase);
                    var (w, rev) = target ? (tw, t) : (sw, s);
                    if (rev == null) return null;
                    return c.Negate ^ Test(c, w, rev);
            }
            return true;
        }

        static bool LinkMatches(string rel, string wanted)
        {
            if (string.Equals(rel, wanted, StringComparison.OrdinalIgnoreCase)) return true;
            return rel.StartsWith(wanted + "-", StringComparison.OrdinalIgnoreCase) && !wanted.EndsWith("-Forward") && !wanted.EndsWith("-Reverse");
        }

        bool Test(Cond c, WorkItemRecord w, RevisionRecord rev)
        {
            // A field the store does not know keeps the name as written and reads as null on every
            // item, so no error is raised. The host rejects such a query with TF51005.
            var f = store.FindField(c.Field)?.ReferenceName ?? c.Field; // a field's name stands for it, as on the host
            switch (c.Op)
            {
                case "EVER": return w.Revisions.Where(r => asOf == null || r.ChangedDate <= asOf).Any(r => Compare(r[f], "=", c.Values[0]));
                case "IN": return c.Values.Any(v => Compare(rev[f], "=", v));
                case "GROUP":
                    var g = Convert.ToString(c.Values[0]);
                    var types = store.TypesInCategory(g).ToList();
                    if (types.Count > 0) return types.Any(x => Compare(rev[f], "=", x));
                    var u = store.FindUser(Convert.ToString(rev[f]));
                    return u != null && u.Groups.Any(x => string.Equals(x, g, StringComparison.OrdinalIgnoreCase));
                case "UNDER":
                    var val = Convert.ToString(rev[f]) ?? ""; var root = Convert.ToString(c.Values[0]);
                    return val.Equals(root, StringComparison.OrdinalIgnoreCase) || val.StartsWith(root.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase);
                // CONTAINS WORDS takes this same case-insensitive substring test. The host does a
                // full-text match on whole words for it.
                case "CONTAINS": return (Convert.ToString(rev[f]) ?? "").IndexOf(Convert.ToString(c.Values[0]), StringComparison.OrdinalIgnoreCase) >= 0;
                default: return Compare(rev[f], c.Op, c.ValueField != null ? rev[c.ValueField] : c.Values[0]);
            }
        }

        bool Compare(object have, string op, object want)
        {
            int cmp;
            var ws = Convert.ToString(want, CultureInfo.InvariantCulture) ?? "";
            if (have == null || have as string == "") cmp = ws == "" ? 0 : -1;
            else if ((have is long || have is int || have is double) && double.TryParse(ws, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)) cmp = Convert.ToDouble(have).CompareTo(d);
            else if (have is DateTime dt) { var wd = ToDate(want); cmp = (want is DateTime || ws.Length <= 10) && dt.TimeOfDay != TimeSpan.Zero && wd.TimeOfDay == TimeSpan.Zero ? dt.Date.CompareTo(wd) : dt.CompareTo(wd); }
            else
            {
                var hs = Convert.ToString(have, CultureInfo.InvariantCulture);
                cmp = string.Compare(hs, ws, StringComparison.OrdinalIgnoreCase);
                if (cmp != 0 && hs.EndsWith(">") && hs.Contains("<")) // identity: "Name <mail>" matches the name or the mail
                {
                    var u = store.FindUser(hs);
                    if (u != null && (string.Equals(u.DisplayName, ws, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Email, ws, StringComparison.OrdinalIgnoreCase))) cmp = 0;
                }
            }
            switch (op)
            {
                case "=": return cmp == 0;
                case "<>": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                case ">=": return cmp >= 0;
            }
            return false;
        }
    }

    public partial class HostStore
    {
        /// <summary>Runs WIQL with @project and @me bound for the caller.</summary>
        public WiqlResult Query(string wiql, string project, UserRecord me = null, DateTime? asOf = null)
        {
            // @currentiteration is always bound to an empty string here. The host resolves it to
            // the team's current iteration path.
            var macros = new Dictionary<string, object> { ["project"] = project ?? "", ["me"] = me?.IdentityName ?? "", ["currentiteration"] = "" };
            return WiqlQuery.Parse(wiql, macros).Run(this, asOf);
        }
    }
}

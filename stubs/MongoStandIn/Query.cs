// Stand-in for a MongoDB server: evaluates query filters, update documents, sorts, projections and the
// aggregation stages the driver sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MongoStandIn
{
  public static class Query
  {
    public static List<BsonDocument> Filter(IEnumerable<BsonDocument> docs, BsonDocument filter)
    {
      return docs.Where(d => Match(d, filter)).ToList();
    }

    // The values a dotted path reaches, stepping into arrays of documents; an array at the end stays whole.
    public static List<BsonValue> Values(BsonValue doc, string path)
    {
      var result = new List<BsonValue>();
      Resolve(doc, path.Split('.'), 0, result);
      return result;
    }

    static void Resolve(BsonValue cur, string[] parts, int i, List<BsonValue> result)
    {
      if (i == parts.Length) { result.Add(cur); return; }
      if (cur is BsonDocument d) { if (d.TryGetValue(parts[i], out var v)) Resolve(v, parts, i + 1, result); }
      else if (cur is BsonArray a)
      {
        if (int.TryParse(parts[i], out int idx)) { if (idx < a.Count) Resolve(a[idx], parts, i + 1, result); }
        else foreach (var e in a) if (e is BsonDocument) Resolve(e, parts, i, result);
      }
    }

    public static bool Equal(BsonValue a, BsonValue b)
    {
      if (a.IsNumeric && b.IsNumeric) return a.ToDecimal() == b.ToDecimal();
      return a.Equals(b);
    }

    // Compares values of the same kind (numbers with numbers); null when the kinds differ.
    static int? CompareSame(BsonValue a, BsonValue b)
    {
      if (a.IsNumeric && b.IsNumeric) return a.ToDecimal().CompareTo(b.ToDecimal());
      if (a.BsonType != b.BsonType) return null;
      return a.CompareTo(b);
    }

    public static int Compare(BsonValue a, BsonValue b)
    {
      return CompareSame(a, b) ?? a.CompareTo(b);
    }

    public static bool Match(BsonDocument doc, BsonDocument filter)
    {
      foreach (var e in filter)
      {
        switch (e.Name)
        {
          case "$and": if (!e.Value.AsBsonArray.All(f => Match(doc, f.AsBsonDocument))) return false; break;
          case "$or": if (!e.Value.AsBsonArray.Any(f => Match(doc, f.AsBsonDocument))) return false; break;
          case "$nor": if (e.Value.AsBsonArray.Any(f => Match(doc, f.AsBsonDocument))) return false; break;
          case "$comment": break;
          default:
            if (e.Name.StartsWith("$")) throw new MongoError(2, "BadValue", "unknown top level operator: " + e.Name);
            if (!MatchField(Values(doc, e.Name), e.Value)) return false;
            break;
        }
      }
      return true;
    }

    static bool IsOperatorDoc(BsonValue v)
    {
      return v is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith("$");
    }

    static bool MatchField(List<BsonValue> values, BsonValue cond)
    {
      if (IsOperatorDoc(cond))
      {
        var d = cond.AsBsonDocument;
        foreach (var op in d)
        {
          if (op.Name == "$options") continue;
          if (!MatchOperator(values, op.Name, op.Value, d)) return false;
        }
        return true;
      }
      if (cond is BsonRegularExpression re) return AnyScalar(values, v => v.IsString && ToRegex(re.Pattern, re.Options).IsMatch(v.AsString));
      return MatchEq(values, cond);
    }

    // True when some reached value, or some element of a reached array, satisfies the test.
    static bool AnyScalar(List<BsonValue> values, Func<BsonValue, bool> test)
    {
      return values.Any(v => test(v) || (v is BsonArray a && a.Any(test)));
    }

    static bool MatchEq(List<BsonValue> values, BsonValue x)
    {
      if (x.IsBsonNull && (values.Count == 0 || values.Any(v => v.IsBsonNull))) return true;
      return AnyScalar(values, v => Equal(v, x));
    }

    /// <summary>
    /// Patterns run on the .NET Regex engine, not the PCRE engine mongod uses, so syntax the two
    /// read differently can match otherwise here; option letters other than i, m, s and x are
    /// ignored.
    /// </summary>
    static Regex ToRegex(string pattern, string options)
    {
      var o = RegexOptions.None;
      if (options != null && options.Contains("i")) o |= RegexOptions.IgnoreCase;
      if (options != null && options.Contains("m")) o |= RegexOptions.Multiline;
      if (options != null && options.Contains("s")) o |= RegexOptions.Singleline;
      if (options != null && options.Contains("x")) o |= RegexOptions.IgnorePatternWhitespace;
      return new Regex(pattern, o);
    }

    static bool MatchOperator(List<BsonValue> values, string op, BsonValue arg, BsonDocument all)
    {
      switch (op)
      {
        case "$eq": return MatchEq(values, arg);
        case "$ne": return !MatchEq(values, arg);
        case "$gt": return AnyScalar(values, v => CompareSame(v, arg) > 0);
        case "$gte": return AnyScalar(values, v => CompareSame(v, arg) >= 0);
        case "$lt": return AnyScalar(values, v => CompareSame(v, arg) < 0);
        case "$lte": return AnyScalar(values, v => CompareSame(v, arg) <= 0);
        case "$in": return arg.AsBsonArray.Any(x => x is BsonRegularExpression ? MatchField(values, x) : MatchEq(values, x));
        case "$nin": return !arg.AsBsonArray.Any(x => x is BsonRegularExpression ? MatchField(values, x) : MatchEq(values, x));
        case "$exists": return (values.Count > 0) == arg.ToBoolean();
        case "$regex":
          string pattern = arg is BsonRegularExpression r ? r.Pattern : arg.AsString;
          string options = arg is BsonRegularExpression r2 ? r2.Options : all.GetValue("$options", "").AsString;
          var regex = ToRegex(pattern, options);
          return AnyScalar(values, v => v.IsString && regex.IsMatch(v.AsString));
        case "$not": return !MatchField(values, arg);
        case "$size": return values.Any(v => v is BsonArray a && a.Count == arg.ToInt32());
        case "$all": return arg.AsBsonArray.All(x => MatchEq(values, x));
        case "$elemMatch":
          return values.Any(v => v is BsonArray a && a.Any(e => IsOperatorDoc(arg) ? MatchField(new List<BsonValue> { e }, arg)
            : e is BsonDocument ed && Match(ed, arg.AsBsonDocument)));
        // Names are checked only against TypeAlias or the BsonType name, so server aliases such as
        // "decimal", "regex" and "number" never match here, and an unknown alias gives no match
        // where the server answers BadValue.
        case "$type":
          return AnyScalar(values, v => arg.IsString ? string.Equals(TypeAlias(v), arg.AsString, StringComparison.OrdinalIgnoreCase) : (int)v.BsonType == arg.ToInt32());
        default: throw new MongoError(2, "BadValue", "unknown operator: " + op);
      }
    }

    static string TypeAlias(BsonValue v)
    {
      switch (v.BsonType)
      {
        case BsonType.Int32: return "int";
        case BsonType.Int64: return "long";
        case BsonType.Document: return "object";
        case BsonType.Binary: return "binData";
        case BsonType.ObjectId: return "objectId";
        case BsonType.Boolean: return "bool";
        case BsonType.DateTime: return "date";
        default: return v.BsonType.ToString();
      }
    }

    public static List<BsonDocument> Page(List<BsonDocument> docs, BsonDocument sort, int skip, int limit)
    {
      IEnumerable<BsonDocument> result = docs;
      if (sort != null && sort.ElementCount > 0)
        result = docs.OrderBy(d => d, Comparer<BsonDocument>.Create((a, b) =>
        {
          foreach (var s in sort)
          {
            int c = Compare(SortKey(a, s.Name), SortKey(b, s.Name)) * (s.Value.ToInt32() < 0 ? -1 : 1);
            if (c != 0) return c;
          }
          return 0;
        }));
      if (skip > 0) result = result.Skip(skip);
      if (limit > 0) result = result.Take(limit);
      return result.ToList();
    }

    static BsonValue SortKey(BsonDocument d, string path)
    {
      return Values(d, path).FirstOrDefault() ?? BsonNull.Value;
    }

    public static BsonDocument Project(BsonDocument doc, BsonDocument projection)
    {
      if (projection == null || projection.ElementCount == 0) return doc;
      bool include = projection.Any(p => p.Name != "_id" && (p.Value.IsBoolean ? p.Value.AsBoolean : p.Value.IsNumeric ? p.Value.ToDouble() != 0 : true));
      bool withId = !projection.Contains("_id") || projection["_id"].ToBoolean();
      var result = new BsonDocument();
      if (include)
      {
        if (withId && doc.Contains("_id")) result["_id"] = doc["_id"];
        // A dotted inclusion copies the whole top-level field (a projection on "a.b" keeps all of
        // "a") where the server keeps only the subfield, and operators such as $slice or
        // $elemMatch count as plain inclusions here.
        foreach (var p in projection)
          if (p.Name != "_id" && doc.Contains(p.Name.Split('.')[0])) result[p.Name.Split('.')[0]] = doc[p.Name.Split('.')[0]];
      }
      else
      {
        result = (BsonDocument)doc.DeepClone();
        // Only top-level names are removed, so an excluded "a.b" leaves the document as it was,
        // while the server removes the nested field.
        foreach (var p in projection) if (p.Name != "_id" || !withId) result.Remove(p.Name);
      }
      return result;
    }

    // A new document for an upsert: the filter's equality fields, then the update.
    public static BsonDocument Upsert(BsonDocument filter, BsonDocument update)
    {
      var doc = new BsonDocument();
      CollectEqualities(filter, doc);
      if (!update.Names.Any(n => n.StartsWith("$")))
      {
        var id = doc.GetValue("_id", update.GetValue("_id", null));
        doc = new BsonDocument(update);
        if (id != null) doc.Set("_id", id);
      }
      else doc = ApplyUpdate(doc, update, true);
      if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
      else if (doc.IndexOfName("_id") != 0) { var id = doc["_id"]; doc.Remove("_id"); doc.InsertAt(0, new BsonElement("_id", id)); }
      return doc;
    }

    static void CollectEqualities(BsonDocument filter, BsonDocument doc)
    {
      foreach (var e in filter)
      {
        if (e.Name == "$and") foreach (var f in e.Value.AsBsonArray) CollectEqualities(f.AsBsonDocument, doc);
        else if (e.Name.StartsWith("$")) continue;
        else if (!IsOperatorDoc(e.Value)) SetPath(doc, e.Name, e.Value);
        else if (e.Value.AsBsonDocument.Contains("$eq")) SetPath(doc, e.Name, e.Value["$eq"]);
      }
    }

    static BsonValue Container(BsonDocument doc, string path, bool create, out string last)
    {
      var parts = path.Split('.');
      BsonValue cur = doc;
      for (int i = 0; i < parts.Length - 1; i++)
      {
        BsonValue next = null;
        if (cur is BsonDocument d) { if (!d.TryGetValue(parts[i], out next) && create) d[parts[i]] = next = new BsonDocument(); }
        else if (cur is BsonArray a && int.TryParse(parts[i], out int idx) && idx < a.Count) next = a[idx];
        if (next == null || !(next is BsonDocument || next is BsonArray)) { last = null; return null; }
        cur = next;
      }
      last = parts[parts.Length - 1];
      return cur;
    }

    static BsonValue GetPath(BsonDocument doc, string path)
    {
      var c = Container(doc, path, false, out string last);
      if (c is BsonDocument d) return d.GetValue(last, null);
      if (c is BsonArray a && int.TryParse(last, out int i) && i < a.Count) return a[i];
      return null;
    }

    static void SetPath(BsonDocument doc, string path, BsonValue value)
    {
      var c = Container(doc, path, true, out string last);
      if (c is BsonDocument d) d[last] = value;
      else if (c is BsonArray a && int.TryParse(last, out int i)) { while (a.Count <= i) a.Add(BsonNull.Value); a[i] = value; }
      else throw new MongoError(28, "PathNotViable", "Cannot create field in path " + path);
    }

    static void RemovePath(BsonDocument doc, string path)
    {
      var c = Container(doc, path, false, out string last);
      if (c is BsonDocument d) d.Remove(last);
      else if (c is BsonArray a && int.TryParse(last, out int i) && i < a.Count) a[i] = BsonNull.Value;
    }

    static BsonValue Arithmetic(BsonValue a, BsonValue b, bool multiply)
    {
      if (a == null) a = multiply ? (BsonValue)0 : 0;
      if (!a.IsNumeric || !b.IsNumeric) throw new MongoError(14, "TypeMismatch", "Cannot apply arithmetic to a non-numeric value");
      if (a.IsDecimal128 || b.IsDecimal128) return multiply ? a.ToDecimal() * b.ToDecimal() : a.ToDecimal() + b.ToDecimal();
      if (a.IsDouble || b.IsDouble) return multiply ? a.ToDouble() * b.ToDouble() : a.ToDouble() + b.ToDouble();
      long r = multiply ? a.ToInt64() * b.ToInt64() : a.ToInt64() + b.ToInt64();
      if (a.IsInt64 || b.IsInt64 || r > int.MaxValue || r < int.MinValue) return r;
      return (int)r;
    }

    static BsonArray ArrayAt(BsonDocument doc, string path)
    {
      var v = GetPath(doc, path);
      if (v == null) { var a = new BsonArray(); SetPath(doc, path, a); return a; }
      if (!v.IsBsonArray) throw new MongoError(2, "BadValue", "The field '" + path + "' must be an array");
      return v.AsBsonArray;
    }

    static IEnumerable<BsonValue> Each(BsonValue v)
    {
      return v is BsonDocument d && d.Contains("$each") ? d["$each"].AsBsonArray : new BsonArray { v };
    }

    static bool PullMatches(BsonValue element, BsonValue cond)
    {
      if (IsOperatorDoc(cond)) return MatchField(new List<BsonValue> { element }, cond);
      if (cond is BsonDocument cd && element is BsonDocument ed) return Match(ed, cd);
      return Equal(element, cond);
    }

    // Applies an update (operators or a replacement) to a copy of the document and returns the copy.
    public static BsonDocument ApplyUpdate(BsonDocument original, BsonDocument update, bool inserting)
    {
      if (!update.Names.Any(n => n.StartsWith("$")))
      {
        var replaced = new BsonDocument("_id", original.GetValue("_id", ObjectId.GenerateNewId()));
        // The replacement's own _id is dropped and the stored one kept, whereas the server rejects
        // a replacement whose _id differs from the stored document's.
        foreach (var e in update) if (e.Name != "_id") replaced.Add(e);
        return replaced;
      }
      var doc = (BsonDocument)original.DeepClone();
      foreach (var group in update)
        foreach (var f in group.Value.AsBsonDocument)
        {
          var current = GetPath(doc, f.Name);
          switch (group.Name)
          {
            case "$set": SetPath(doc, f.Name, f.Value); break;
            case "$setOnInsert": if (inserting) SetPath(doc, f.Name, f.Value); break;
            case "$unset": RemovePath(doc, f.Name); break;
            case "$inc": SetPath(doc, f.Name, Arithmetic(current, f.Value, false)); break;
            case "$mul": SetPath(doc, f.Name, Arithmetic(current, f.Value, true)); break;
            case "$min": if (current == null || Compare(f.Value, current) < 0) SetPath(doc, f.Name, f.Value); break;
            case "$max": if (current == null || Compare(f.Value, current) > 0) SetPath(doc, f.Name, f.Value); break;
            // Always stores a date, whereas the server stores a timestamp when the value is {
            // $type: "timestamp" }.
            case "$currentDate": SetPath(doc, f.Name, new BsonDateTime(DateTime.UtcNow)); break;
            case "$rename":
              if (current != null) { RemovePath(doc, f.Name); SetPath(doc, f.Value.AsString, current); }
              break;
            case "$push":
              var arr = ArrayAt(doc, f.Name);
              var items = Each(f.Value).ToList();
              // A negative $position, which the server counts back from the array's end, stays
              // negative here, so Insert throws and the command comes back as BadValue.
              if (f.Value is BsonDocument pd && pd.Contains("$position")) { int at = Math.Min(pd["$position"].ToInt32(), arr.Count); foreach (var x in items) arr.Insert(at++, x); }
              else arr.AddRange(items);
              // $slice is applied after the insert as on the server, but a $sort modifier is not
              // read here, while the server sorts the array before slicing.
              if (f.Value is BsonDocument sd && sd.Contains("$slice"))
              {
                int n = sd["$slice"].ToInt32();
                var kept = n >= 0 ? arr.Take(n).ToList() : arr.Skip(Math.Max(0, arr.Count + n)).ToList();
                arr.Clear(); arr.AddRange(kept);
              }
              break;
            case "$addToSet":
              var set = ArrayAt(doc, f.Name);
              foreach (var x in Each(f.Value)) if (!set.Any(y => Equal(x, y))) set.Add(x);
              break;
            case "$pull":
              if (current is BsonArray pa) { var keep = pa.Where(x => !PullMatches(x, f.Value)).ToList(); pa.Clear(); pa.AddRange(keep); }
              break;
            case "$pullAll":
              if (current is BsonArray pl) { var keep = pl.Where(x => !f.Value.AsBsonArray.Any(y => Equal(x, y))).ToList(); pl.Clear(); pl.AddRange(keep); }
              break;
            case "$pop":
              if (current is BsonArray pp && pp.Count > 0) pp.RemoveAt(f.Value.ToInt32() < 0 ? 0 : pp.Count - 1);
              break;
            default: throw new MongoError(9, "FailedToParse", "Unknown modifier: " + group.Name);
          }
        }
      return doc;
    }

    // The aggregation stages that the driver's CountDocuments and simple pipelines use.
    public static List<BsonDocument> Aggregate(List<BsonDocument> docs, BsonArray pipeline)
    {
      var cur = docs.ToList();
      foreach (BsonDocument stage in pipeline)
      {
        var s = stage.GetElement(0);
        switch (s.Name)
        {
          case "$match": cur = Filter(cur, s.Value.AsBsonDocument); break;
          case "$sort": cur = Page(cur, s.Value.AsBsonDocument, 0, 0); break;
          case "$skip": cur = cur.Skip(s.Value.ToInt32()).ToList(); break;
          case "$limit": cur = cur.Take(s.Value.ToInt32()).ToList(); break;
          case "$project": cur = cur.Select(d => Project(d, s.Value.AsBsonDocument)).ToList(); break;
          // Empty input still yields one document holding 0, whereas the server's $count stage
          // returns no document at all when nothing reaches it.
          case "$count": cur = new List<BsonDocument> { new BsonDocument(s.Value.AsString, cur.Count) }; break;
          case "$unwind":
            string path = (s.Value.IsString ? s.Value.AsString : s.Value["path"].AsString).TrimStart('$');
            // Documents whose field is missing, empty or not an array are dropped and
            // preserveNullAndEmptyArrays and includeArrayIndex are ignored, whereas the server
            // unwinds a non-array, non-null value as if it were a one-element array.
            cur = cur.SelectMany(d => GetPath(d, path) is BsonArray a
              ? a.Select(x => { var c = (BsonDocument)d.DeepClone(); SetPath(c, path, x); return c; })
              : Enumerable.Empty<BsonDocument>()).ToList();
            break;
          case "$group": cur = Group(cur, s.Value.AsBsonDocument); break;
          default: throw new MongoError(40324, "Location40324", "Unrecognized pipeline stage name: '" + s.Name + "'");
        }
      }
      return cur;
    }

    /// <summary>
    /// Only a "$path" string is evaluated; expression operators and documents, such as a compound
    /// group key, come back as written, whereas the server evaluates them.
    /// </summary>
    static BsonValue Eval(BsonDocument d, BsonValue expr)
    {
      if (expr.IsString && expr.AsString.StartsWith("$")) return GetPath(d, expr.AsString.Substring(1)) ?? BsonNull.Value;
      return expr;
    }

    static List<BsonDocument> Group(List<BsonDocument> docs, BsonDocument spec)
    {
      var groups = new List<KeyValuePair<BsonValue, List<BsonDocument>>>();
      foreach (var d in docs)
      {
        var key = Eval(d, spec["_id"]);
        int i = groups.FindIndex(g => Equal(g.Key, key));
        if (i < 0) groups.Add(new KeyValuePair<BsonValue, List<BsonDocument>>(key, new List<BsonDocument> { d }));
        else groups[i].Value.Add(d);
      }
      return groups.Select(g =>
      {
        var r = new BsonDocument("_id", g.Key);
        foreach (var acc in spec.Where(e => e.Name != "_id"))
        {
          var a = acc.Value.AsBsonDocument.GetElement(0);
          var vals = g.Value.Select(d => Eval(d, a.Value)).ToList();
          switch (a.Name)
          {
            case "$sum": r[acc.Name] = vals.Where(v => v.IsNumeric).Aggregate((BsonValue)0, (x, y) => Arithmetic(x, y, false)); break;
            case "$first": r[acc.Name] = vals.First(); break;
            case "$last": r[acc.Name] = vals.Last(); break;
            case "$max": r[acc.Name] = vals.OrderBy(v => v, Comparer<BsonValue>.Create(Compare)).Last(); break;
            case "$min": r[acc.Name] = vals.OrderBy(v => v, Comparer<BsonValue>.Create(Compare)).First(); break;
            case "$push": r[acc.Name] = new BsonArray(vals); break;
            default: throw new MongoError(15952, "Location15952", "unknown group operator '" + a.Name + "'");
          }
        }
        return r;
      }).ToList();
    }
  }
}

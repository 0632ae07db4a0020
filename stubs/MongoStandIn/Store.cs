// Stand-in for a MongoDB server: the databases and collections, and the commands run on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace MongoStandIn
{
  public class Collection
  {
    public List<BsonDocument> Docs = new List<BsonDocument>();
    public List<BsonDocument> Indexes = new List<BsonDocument> { new BsonDocument { { "v", 2 }, { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } } };
  }

  public class Store
  {
    readonly string _folder;
    readonly object _lock = new object();
    readonly Dictionary<string, Dictionary<string, Collection>> _dbs = new Dictionary<string, Dictionary<string, Collection>>();
    /// <summary>
    /// Open cursors stay here until getMore drains them or killCursors removes them; none expires
    /// when idle, unlike a real server, which by default closes a cursor left idle for ten minutes.
    /// </summary>
    readonly Dictionary<long, KeyValuePair<string, Queue<BsonDocument>>> _cursors = new Dictionary<long, KeyValuePair<string, Queue<BsonDocument>>>();
    long _nextCursor = 1;

    public Store(string folder)
    {
      _folder = folder;
      if (folder == null) return;
      Directory.CreateDirectory(folder);
      foreach (var dbDir in Directory.GetDirectories(folder))
        foreach (var file in Directory.GetFiles(dbDir, "*.bson"))
        {
          var c = Get(Path.GetFileName(dbDir), Path.GetFileNameWithoutExtension(file), true);
          using (var s = System.IO.File.OpenRead(file))
          {
            c.Indexes = ReadDoc(s)["indexes"].AsBsonArray.Select(i => i.AsBsonDocument).ToList();
            while (s.Position < s.Length) c.Docs.Add(ReadDoc(s));
          }
        }
    }

    static BsonDocument ReadDoc(Stream s)
    {
      using (var r = new BsonBinaryReader(s, new BsonBinaryReaderSettings { MaxDocumentSize = int.MaxValue }))
        return BsonSerializer.Deserialize<BsonDocument>(r);
    }

    void Save(string db, string name)
    {
      if (_folder == null) return;
      string dir = Path.Combine(_folder, db), file = Path.Combine(dir, name + ".bson");
      Dictionary<string, Collection> cols;
      if (!_dbs.TryGetValue(db, out cols) || !cols.ContainsKey(name)) { if (System.IO.File.Exists(file)) System.IO.File.Delete(file); return; }
      Directory.CreateDirectory(dir);
      using (var s = System.IO.File.Create(file + ".tmp"))
      {
        var header = new BsonDocument("indexes", new BsonArray(cols[name].Indexes)).ToBson();
        s.Write(header, 0, header.Length);
        foreach (var d in cols[name].Docs) { var b = d.ToBson(); s.Write(b, 0, b.Length); }
      }
      if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
      System.IO.File.Move(file + ".tmp", file);
    }

    Collection Get(string db, string name, bool create)
    {
      Dictionary<string, Collection> cols;
      if (!_dbs.TryGetValue(db, out cols))
      {
        if (!create) return null;
        _dbs[db] = cols = new Dictionary<string, Collection>();
      }
      Collection c;
      if (!cols.TryGetValue(name, out c) && create) cols[name] = c = new Collection();
      return c;
    }

    static BsonDocument Ok(BsonDocument d = null) { d = d ?? new BsonDocument(); d["ok"] = 1.0; return d; }

    public BsonDocument Execute(BsonDocument cmd, int connectionId)
    {
      string name = cmd.GetElement(0).Name, db = cmd.GetValue("$db", "admin").AsString;
      BsonValue arg = cmd[0];
      string coll = arg.IsString ? arg.AsString : null;
      lock (_lock)
      {
        switch (name.ToLowerInvariant())
        {
          case "hello": case "ismaster":
            return Ok(new BsonDocument { { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true }, { "maxBsonObjectSize", 16777216 },
              { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
              { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", connectionId }, { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "readOnly", false } });
          case "buildinfo":
            // The version is a fixed answer here; a real server reports its own build.
            return Ok(new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } }, { "maxBsonObjectSize", 16777216 } });
          case "ping": case "endsessions": case "getlasterror":
            return Ok();
          case "find": return Find(db, coll, cmd);
          case "getmore": return GetMore(db, cmd);
          case "killcursors":
            var killed = new BsonArray();
            // Ids that name no open cursor are left out of every list here, whereas a real server
            // reports them under cursorsNotFound.
            foreach (var id in cmd["cursors"].AsBsonArray) if (_cursors.Remove(id.ToInt64())) killed.Add(id);
            return Ok(new BsonDocument { { "cursorsKilled", killed }, { "cursorsNotFound", new BsonArray() }, { "cursorsAlive", new BsonArray() }, { "cursorsUnknown", new BsonArray() } });
          case "insert": return Insert(db, coll, cmd);
          case "update": return Update(db, coll, cmd);
          case "delete": return Delete(db, coll, cmd);
          case "findandmodify": return FindAndModify(db, coll, cmd);
          case "count":
            var found = Query.Page(Query.Filter(Docs(db, coll), cmd.GetValue("query", new BsonDocument()) as BsonDocument ?? new BsonDocument()), null, cmd.GetValue("skip", 0).ToInt32(), cmd.GetValue("limit", 0).ToInt32());
            return Ok(new BsonDocument("n", found.Count));
          case "distinct":
            var values = new BsonArray();
            foreach (var d in Query.Filter(Docs(db, coll), cmd.GetValue("query", new BsonDocument()) as BsonDocument ?? new BsonDocument()))
              foreach (var v in Query.Values(d, cmd["key"].AsString))
                foreach (var x in v.IsBsonArray ? v.AsBsonArray.ToList() : new List<BsonValue> { v })
                  if (!values.Any(y => Query.Equal(x, y))) values.Add(x);
            return Ok(new BsonDocument("values", values));
          case "aggregate":
            return CursorReply(db, coll, Query.Aggregate(Docs(db, coll), cmd["pipeline"].AsBsonArray), cmd["cursor"].AsBsonDocument.GetValue("batchSize", 101).ToInt32());
          case "create":
            if (Get(db, coll, false) != null) throw new MongoError(48, "NamespaceExists", "Collection already exists. NS: " + db + "." + coll);
            Get(db, coll, true); Save(db, coll);
            return Ok();
          case "createindexes": return CreateIndexes(db, coll, cmd);
          case "listindexes":
            var c = Get(db, coll, false);
            if (c == null) throw new MongoError(26, "NamespaceNotFound", "ns does not exist: " + db + "." + coll);
            return CursorReply(db, coll, c.Indexes.Select(i => (BsonDocument)i.DeepClone()).ToList(), 101);
          case "dropindexes":
            var ci = Get(db, coll, false);
            if (ci == null) throw new MongoError(26, "NamespaceNotFound", "ns not found");
            string ix = cmd["index"].IsString ? cmd["index"].AsString : null;
            // A real server refuses to drop the _id_ index and answers IndexNotFound when a name
            // or key matches nothing; here the _id_ index is silently kept and an unmatched index
            // still gets ok.
            ci.Indexes.RemoveAll(i => i["name"] != "_id_" && (ix == "*" || i["name"] == ix || (ix == null && i["key"].Equals(cmd["index"]))));
            Save(db, coll);
            return Ok();
          case "listcollections":
            Dictionary<string, Collection> cols;
            var list = new List<BsonDocument>();
            if (_dbs.TryGetValue(db, out cols))
              foreach (var n in cols.Keys.OrderBy(k => k, StringComparer.Ordinal))
                list.Add(new BsonDocument { { "name", n }, { "type", "collection" }, { "options", new BsonDocument() }, { "info", new BsonDocument("readOnly", false) }, { "idIndex", cols[n].Indexes[0] } });
            return CursorReply(db, "$cmd.listCollections", Query.Filter(list, cmd.GetValue("filter", new BsonDocument()).AsBsonDocument), 101);
          case "listdatabases":
            // Sizes are always 0 here, unlike a real server, which reports the bytes each database
            // takes on disk.
            return Ok(new BsonDocument { { "databases", new BsonArray(_dbs.Keys.Select(k => new BsonDocument { { "name", k }, { "sizeOnDisk", 0 }, { "empty", _dbs[k].Count == 0 } })) }, { "totalSize", 0 } });
          case "drop":
            Dictionary<string, Collection> dcols;
            if (!_dbs.TryGetValue(db, out dcols) || !dcols.ContainsKey(coll)) throw new MongoError(26, "NamespaceNotFound", "ns not found");
            int was = dcols[coll].Indexes.Count;
            dcols.Remove(coll); Save(db, coll);
            return Ok(new BsonDocument { { "ns", db + "." + coll }, { "nIndexesWas", was } });
          case "dropdatabase":
            Dictionary<string, Collection> ddb;
            if (_dbs.TryGetValue(db, out ddb)) { var names = ddb.Keys.ToList(); _dbs.Remove(db); foreach (var n in names) Save(db, n); }
            return Ok(new BsonDocument("dropped", db));
          default:
            // Commands not listed above, authentication and transaction commands among them, fail
            // here with CommandNotFound, where a real server would run them.
            throw new MongoError(59, "CommandNotFound", "no such command: '" + name + "'");
        }
      }
    }

    List<BsonDocument> Docs(string db, string coll)
    {
      var c = Get(db, coll, false);
      return c == null ? new List<BsonDocument>() : c.Docs;
    }

    BsonDocument Find(string db, string coll, BsonDocument cmd)
    {
      var docs = Query.Filter(Docs(db, coll), cmd.GetValue("filter", new BsonDocument()).AsBsonDocument);
      docs = Query.Page(docs, cmd.GetValue("sort", null) as BsonDocument, cmd.GetValue("skip", 0).ToInt32(), Math.Abs(cmd.GetValue("limit", 0).ToInt32()));
      var projection = cmd.GetValue("projection", null) as BsonDocument;
      docs = docs.Select(d => Query.Project(d, projection)).ToList();
      int batch = cmd.GetValue("batchSize", 101).ToInt32();
      if (cmd.GetValue("singleBatch", false).ToBoolean() || cmd.GetValue("limit", 0).ToInt32() < 0) batch = Math.Max(docs.Count, 1);
      return CursorReply(db, coll, docs, batch);
    }

    BsonDocument CursorReply(string db, string coll, List<BsonDocument> docs, int batchSize)
    {
      var queue = new Queue<BsonDocument>(docs);
      var batch = TakeBatch(queue, batchSize);
      long id = 0;
      if (queue.Count > 0) { id = _nextCursor++; _cursors[id] = new KeyValuePair<string, Queue<BsonDocument>>(db + "." + coll, queue); }
      return Ok(new BsonDocument("cursor", new BsonDocument { { "firstBatch", batch }, { "id", id }, { "ns", db + "." + coll } }));
    }

    static BsonArray TakeBatch(Queue<BsonDocument> queue, int batchSize)
    {
      var batch = new BsonArray();
      long bytes = 0;
      if (batchSize <= 0) batchSize = int.MaxValue;
      while (queue.Count > 0 && batch.Count < batchSize && bytes < 8000000)
      {
        var d = queue.Dequeue();
        bytes += d.ToBson().Length;
        batch.Add(d);
      }
      return batch;
    }

    BsonDocument GetMore(string db, BsonDocument cmd)
    {
      long id = cmd[0].ToInt64();
      KeyValuePair<string, Queue<BsonDocument>> cursor;
      if (!_cursors.TryGetValue(id, out cursor)) throw new MongoError(43, "CursorNotFound", "cursor id " + id + " not found");
      var batch = TakeBatch(cursor.Value, cmd.GetValue("batchSize", 0).ToInt32());
      if (cursor.Value.Count == 0) { _cursors.Remove(id); id = 0; }
      return Ok(new BsonDocument("cursor", new BsonDocument { { "nextBatch", batch }, { "id", id }, { "ns", cursor.Key } }));
    }

    BsonDocument Insert(string db, string coll, BsonDocument cmd)
    {
      var c = Get(db, coll, true);
      int n = 0, index = 0;
      var errors = new BsonArray();
      foreach (BsonDocument d in cmd["documents"].AsBsonArray)
      {
        if (!d.Contains("_id")) d.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
        string dup = Duplicate(c, d, null);
        if (dup != null)
        {
          errors.Add(new BsonDocument { { "index", index }, { "code", 11000 }, { "errmsg", "E11000 duplicate key error collection: " + db + "." + coll + " index: " + dup } });
          if (cmd.GetValue("ordered", true).ToBoolean()) break;
        }
        else { c.Docs.Add(d); n++; }
        index++;
      }
      Save(db, coll);
      var reply = new BsonDocument("n", n);
      if (errors.Count > 0) reply["writeErrors"] = errors;
      return Ok(reply);
    }

    // The name of a unique index (the _id index included) that the document would break, or null.
    static string Duplicate(Collection c, BsonDocument d, BsonDocument self)
    {
      foreach (var ix in c.Indexes)
      {
        if (ix["name"] != "_id_" && !ix.GetValue("unique", false).ToBoolean()) continue;
        var keys = ix["key"].AsBsonDocument.Names.ToList();
        Func<BsonDocument, BsonArray> key = x => new BsonArray(keys.Select(k => Query.Values(x, k).FirstOrDefault() ?? BsonNull.Value));
        var mine = key(d);
        if (c.Docs.Any(o => o != self && Query.Equal(key(o), mine))) return ix["name"].AsString;
      }
      return null;
    }

    BsonDocument Update(string db, string coll, BsonDocument cmd)
    {
      var c = Get(db, coll, true);
      int n = 0, modified = 0, index = 0;
      var upserted = new BsonArray();
      var errors = new BsonArray();
      foreach (BsonDocument u in cmd["updates"].AsBsonArray)
      {
        var filter = u.GetValue("q", new BsonDocument()).AsBsonDocument;
        var update = u["u"].AsBsonDocument;
        var matches = Query.Filter(c.Docs, filter);
        if (!u.GetValue("multi", false).ToBoolean() && matches.Count > 1) matches = matches.Take(1).ToList();
        try
        {
          if (matches.Count == 0 && u.GetValue("upsert", false).ToBoolean())
          {
            var doc = Query.Upsert(filter, update);
            string dup = Duplicate(c, doc, null);
            if (dup != null) throw new MongoError(11000, "DuplicateKey", "E11000 duplicate key error index: " + dup);
            c.Docs.Add(doc); n++;
            upserted.Add(new BsonDocument { { "index", index }, { "_id", doc["_id"] } });
          }
          foreach (var d in matches)
          {
            var changed = Query.ApplyUpdate(d, update, false);
            string dup = Duplicate(c, changed, d);
            if (dup != null) throw new MongoError(11000, "DuplicateKey", "E11000 duplicate key error index: " + dup);
            n++;
            if (!changed.Equals(d)) { modified++; c.Docs[c.Docs.IndexOf(d)] = changed; }
          }
        }
        catch (MongoError e)
        {
          errors.Add(new BsonDocument { { "index", index }, { "code", e.Code }, { "errmsg", e.Message } });
          if (cmd.GetValue("ordered", true).ToBoolean()) break;
        }
        index++;
      }
      Save(db, coll);
      var reply = new BsonDocument { { "n", n }, { "nModified", modified } };
      if (upserted.Count > 0) reply["upserted"] = upserted;
      if (errors.Count > 0) reply["writeErrors"] = errors;
      return Ok(reply);
    }

    BsonDocument Delete(string db, string coll, BsonDocument cmd)
    {
      var c = Get(db, coll, false);
      int n = 0;
      foreach (BsonDocument del in cmd["deletes"].AsBsonArray)
      {
        if (c == null) break;
        var matches = Query.Filter(c.Docs, del["q"].AsBsonDocument);
        if (del.GetValue("limit", 0).ToInt32() == 1) matches = matches.Take(1).ToList();
        foreach (var d in matches) { c.Docs.Remove(d); n++; }
      }
      if (c != null) Save(db, coll);
      return Ok(new BsonDocument("n", n));
    }

    BsonDocument FindAndModify(string db, string coll, BsonDocument cmd)
    {
      var c = Get(db, coll, true);
      var query = cmd.GetValue("query", new BsonDocument()).AsBsonDocument;
      var doc = Query.Page(Query.Filter(c.Docs, query), cmd.GetValue("sort", null) as BsonDocument, 0, 1).FirstOrDefault();
      var last = new BsonDocument { { "n", doc == null ? 0 : 1 } };
      BsonDocument value = doc;
      if (cmd.GetValue("remove", false).ToBoolean()) { if (doc != null) c.Docs.Remove(doc); }
      else if (cmd.Contains("update"))
      {
        var update = cmd["update"].AsBsonDocument;
        if (doc != null)
        {
          var changed = Query.ApplyUpdate(doc, update, false);
          // No unique index is checked here, unlike in insert and update, so this change or the
          // upsert below can store a duplicate key that a real server would reject with E11000.
          c.Docs[c.Docs.IndexOf(doc)] = changed;
          last["updatedExisting"] = true;
          if (cmd.GetValue("new", false).ToBoolean()) value = changed;
        }
        else if (cmd.GetValue("upsert", false).ToBoolean())
        {
          var created = Query.Upsert(query, update);
          c.Docs.Add(created);
          last["n"] = 1; last["updatedExisting"] = false; last["upserted"] = created["_id"];
          value = cmd.GetValue("new", false).ToBoolean() ? created : null;
        }
      }
      Save(db, coll);
      if (value != null) value = Query.Project(value, cmd.GetValue("fields", null) as BsonDocument);
      return Ok(new BsonDocument { { "lastErrorObject", last }, { "value", (BsonValue)value ?? BsonNull.Value } });
    }

    BsonDocument CreateIndexes(string db, string coll, BsonDocument cmd)
    {
      bool created = Get(db, coll, false) == null;
      var c = Get(db, coll, true);
      int before = c.Indexes.Count;
      foreach (BsonDocument ix in cmd["indexes"].AsBsonArray)
      {
        if (!ix.Contains("name")) ix["name"] = string.Join("_", ix["key"].AsBsonDocument.Select(e => e.Name + "_" + e.Value));
        // An index whose name exists is skipped even if its key differs, and a unique index is
        // added without checking the stored documents; a real server rejects both a conflicting
        // spec and a unique index over duplicate values.
        if (c.Indexes.Any(i => i["name"] == ix["name"])) continue;
        var copy = new BsonDocument("v", 2).AddRange(ix);
        c.Indexes.Add(copy);
      }
      Save(db, coll);
      return Ok(new BsonDocument { { "createdCollectionAutomatically", created }, { "numIndexesBefore", before }, { "numIndexesAfter", c.Indexes.Count } });
    }
  }
}

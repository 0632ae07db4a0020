// Stand-in for a MongoDB server (mongod): speaks the wire protocol (OP_MSG, and OP_QUERY/OP_REPLY for the
// driver's first handshake) on a loopback port and answers the commands MongoDB.Driver 3.x sends for the
// program's calls. Documents are kept in memory, and in files under a folder when one is given.
// Usage: MongoStandIn.exe [folder] [--port N]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace MongoStandIn
{
  public static class Server
  {
    static int _connections, _requests;

    public static void Main(string[] args)
    {
      int port = 27017; string folder = null;
      for (int i = 0; i < args.Length; i++)
      {
        if (args[i] == "--port") port = int.Parse(args[++i]);
        else folder = args[i];
      }
      var store = new Store(folder);
      var listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      Console.WriteLine("MongoStandIn listening on 127.0.0.1:" + port + (folder == null ? " (in memory)" : " (folder " + folder + ")"));
      while (true)
      {
        var client = listener.AcceptTcpClient();
        int id = Interlocked.Increment(ref _connections);
        new Thread(() => Serve(client, store, id)) { IsBackground = true }.Start();
      }
    }

    static void Serve(TcpClient client, Store store, int connectionId)
    {
      try
      {
        using (client)
        {
          client.NoDelay = true;
          var stream = client.GetStream();
          var reader = new BinaryReader(stream);
          while (true)
          {
            int length = reader.ReadInt32(), requestId = reader.ReadInt32();
            reader.ReadInt32();
            int opCode = reader.ReadInt32();
            var body = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 16)));
            byte[] reply;
            // Only OP_MSG and the legacy OP_QUERY are read; any other opcode, OP_COMPRESSED
            // included, ends the connection, whereas mongod accepts compressed messages when
            // compression was negotiated.
            if (opCode == 2013)
            {
              uint flags = body.ReadUInt32();
              BsonDocument command = null;
              var sequences = new List<KeyValuePair<string, BsonArray>>();
              // With the checksumPresent flag set the trailing four bytes are left unread and
              // never checked, while mongod verifies that CRC-32C checksum.
              long end = body.BaseStream.Length - ((flags & 1) != 0 ? 4 : 0);
              while (body.BaseStream.Position < end)
              {
                if (body.ReadByte() == 0) command = ReadDocument(body);
                else
                {
                  long start = body.BaseStream.Position;
                  int size = body.ReadInt32();
                  string identifier = ReadCString(body);
                  var docs = new BsonArray();
                  while (body.BaseStream.Position < start + size) docs.Add(ReadDocument(body));
                  sequences.Add(new KeyValuePair<string, BsonArray>(identifier, docs));
                }
              }
              foreach (var s in sequences) command[s.Key] = s.Value;
              var result = Run(store, command, connectionId);
              if ((flags & 2) != 0) continue; // moreToCome: the client wants no answer
              var doc = result.ToBson();
              var ms = new MemoryStream();
              var w = new BinaryWriter(ms);
              w.Write(0); w.Write(Interlocked.Increment(ref _requests)); w.Write(requestId); w.Write(2013);
              w.Write(0u); w.Write((byte)0); w.Write(doc);
              reply = ms.ToArray();
            }
            else if (opCode == 2004)
            {
              body.ReadInt32();
              ReadCString(body);
              body.ReadInt32(); body.ReadInt32();
              var query = ReadDocument(body);
              if (query.Contains("$query")) query = query["$query"].AsBsonDocument;
              var doc = Run(store, query, connectionId).ToBson();
              var ms = new MemoryStream();
              var w = new BinaryWriter(ms);
              w.Write(0); w.Write(Interlocked.Increment(ref _requests)); w.Write(requestId); w.Write(1);
              w.Write(0); w.Write(0L); w.Write(0); w.Write(1); w.Write(doc);
              reply = ms.ToArray();
            }
            else return;
            BitConverter.GetBytes(reply.Length).CopyTo(reply, 0);
            stream.Write(reply, 0, reply.Length);
          }
        }
      }
      catch (EndOfStreamException) { }
      catch (IOException) { }
      catch (Exception e) { Console.Error.WriteLine(e); }
    }

    static BsonDocument ReadDocument(BinaryReader r)
    {
      int size = r.ReadInt32();
      r.BaseStream.Position -= 4;
      var bytes = r.ReadBytes(size);
      using (var br = new BsonBinaryReader(new MemoryStream(bytes), new BsonBinaryReaderSettings { MaxDocumentSize = int.MaxValue }))
        return BsonSerializer.Deserialize<BsonDocument>(br);
    }

    static string ReadCString(BinaryReader r)
    {
      var bytes = new List<byte>();
      byte b;
      while ((b = r.ReadByte()) != 0) bytes.Add(b);
      return Encoding.UTF8.GetString(bytes.ToArray());
    }

    static BsonDocument Run(Store store, BsonDocument command, int connectionId)
    {
      try
      {
        return store.Execute(command, connectionId);
      }
      catch (MongoError e)
      {
        if (e.Code != 26) Console.Error.WriteLine(command.GetElement(0).Name + ": " + e.Message);
        return new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", e.Code }, { "codeName", e.CodeName } };
      }
      catch (Exception e)
      {
        Console.Error.WriteLine(command.GetElement(0).Name + ": " + e);
        return new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", 2 }, { "codeName", "BadValue" } };
      }
    }
  }

  public class MongoError : Exception
  {
    public int Code; public string CodeName;
    public MongoError(int code, string codeName, string message) : base(message) { Code = code; CodeName = codeName; }
  }
}

// Stand-in for GH_IO: a loose chunk of named, optionally indexed items with a binary form of its own.
using System;
using System.Collections.Generic;
using System.IO;

namespace GH_IO.Serialization
{
    /// <summary>
    /// This stub keeps only Guid, string and Int32 items, with an optional index only on Guids,
    /// while GH_IO's chunks also hold booleans, doubles, other value types and nested child chunks.
    /// </summary>
    public class GH_LooseChunk
    {
        private const string Magic = "GH_LooseChunk/1";
        private readonly Dictionary<(string name, int index), object> items = new Dictionary<(string, int), object>();

        public GH_LooseChunk(string name) => Name = name;

        public string Name { get; private set; }

        public void SetGuid(string name, Guid value) => items[(name, -1)] = value;
        public void SetGuid(string name, int index, Guid value) => items[(name, index)] = value;
        public void SetString(string name, string value) => items[(name, -1)] = value;
        public void SetInt32(string name, int value) => items[(name, -1)] = value;

        public Guid GetGuid(string name) => Get<Guid>(name, -1);
        public Guid GetGuid(string name, int index) => Get<Guid>(name, index);
        public string GetString(string name) => Get<string>(name, -1);
        public int GetInt32(string name) => Get<int>(name, -1);

        public bool ItemExists(string name) => items.ContainsKey((name, -1));

        private T Get<T>(string name, int index)
        {
            if (!items.TryGetValue((name, index), out var value))
                throw new KeyNotFoundException($"No item {name}({index}) in chunk {Name}.");
            return (T)value;
        }

        public byte[] Serialize_Binary()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Magic);
                writer.Write(Name);
                writer.Write(items.Count);
                foreach (var item in items)
                {
                    writer.Write(item.Key.name);
                    writer.Write(item.Key.index);
                    switch (item.Value)
                    {
                        case Guid g: writer.Write((byte)0); writer.Write(g.ToByteArray()); break;
                        case string s: writer.Write((byte)1); writer.Write(s); break;
                        case null: writer.Write((byte)3); break;
                        default: writer.Write((byte)2); writer.Write((int)item.Value); break;
                    }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>Replaces every item with those in the data; throws on data that is not a chunk.</summary>
        public bool Deserialize_Binary(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                if (reader.ReadString() != Magic) throw new InvalidDataException("Not a loose chunk.");
                Name = reader.ReadString();
                items.Clear();
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    var key = (reader.ReadString(), reader.ReadInt32());
                    switch (reader.ReadByte())
                    {
                        case 0: items[key] = new Guid(reader.ReadBytes(16)); break;
                        case 1: items[key] = reader.ReadString(); break;
                        case 2: items[key] = reader.ReadInt32(); break;
                        case 3: items[key] = null; break;
                        default: throw new InvalidDataException("Unknown item type.");
                    }
                }
            }
            return true;
        }
    }
}

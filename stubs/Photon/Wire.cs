// Stand-in for Photon's serialization (ExitGames.Client.Photon): values as tagged JSON, custom types
// through the serializers registered with PhotonPeer.RegisterType.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);
    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class PhotonPeer
    {
        internal static readonly Dictionary<Type, (byte code, SerializeMethod write)> writers = new Dictionary<Type, (byte, SerializeMethod)>();
        internal static readonly Dictionary<byte, (Type type, DeserializeMethod read)> readers = new Dictionary<byte, (Type, DeserializeMethod)>();

        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            // Registering a type again returns true here and replaces its serializers; Photon
            // refuses a type or a code that is already registered and returns false.
            if (readers.ContainsKey(code) && readers[code].type != customType) return false;
            writers[customType] = (code, serializeMethod);
            readers[code] = (customType, constructor);
            return true;
        }
    }

    /// <summary>A missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }

    internal static class Wire
    {
        public static JsonNode Encode(object value)
        {
            switch (value)
            {
                case null: return new JsonObject { ["t"] = "null" };
                case int i: return new JsonObject { ["t"] = "int", ["v"] = i };
                case byte b: return new JsonObject { ["t"] = "byte", ["v"] = b };
                case string s: return new JsonObject { ["t"] = "string", ["v"] = s };
                case Hashtable h:
                    return new JsonObject { ["t"] = "hashtable", ["v"] = new JsonArray(h.Select(p => (JsonNode)new JsonArray(Encode(p.Key), Encode(p.Value))).ToArray()) };
            }
            Type type = value.GetType();
            if (PhotonPeer.writers.TryGetValue(type, out var custom))
                return new JsonObject { ["t"] = "custom", ["c"] = custom.code, ["v"] = Convert.ToBase64String(custom.write(value)) };
            if (value is Array array)
                return new JsonObject { ["t"] = "array", ["e"] = type.GetElementType().AssemblyQualifiedName, ["v"] = new JsonArray(array.Cast<object>().Select(Encode).ToArray()) };
            // Values of any other type, such as bool, float, long or a Dictionary, throw here,
            // though Photon's protocol serializes them.
            throw new ArgumentException("Photon cannot serialize " + type);
        }

        public static object Decode(JsonNode node)
        {
            JsonNode v = node["v"];
            switch ((string)node["t"])
            {
                case "null": return null;
                case "int": return (int)v;
                case "byte": return (byte)v;
                case "string": return (string)v;
                case "hashtable":
                    Hashtable h = new Hashtable();
                    foreach (JsonNode pair in v.AsArray()) h[Decode(pair[0])] = Decode(pair[1]);
                    return h;
                case "custom":
                    return PhotonPeer.readers[(byte)node["c"]].read(Convert.FromBase64String((string)v));
                default:
                    JsonArray items = v.AsArray();
                    Array result = Array.CreateInstance(Type.GetType((string)node["e"]), items.Count);
                    for (int i = 0; i < items.Count; i++) result.SetValue(Decode(items[i]), i);
                    return result;
            }
        }
    }
}

// Stand-in for Polenter.Serialization's SharpSerializer: writes an object with its type names as JSON
// to a stream and reads it back.
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Polenter.Serialization
{
    public class SharpSerializer
    {
        private readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });

        // The stand-in writes JSON in both modes; the flag is kept as given.
        public SharpSerializer(bool binarySerialization)
        {
            BinarySerialization = binarySerialization;
        }

        public bool BinarySerialization { get; }

        // The stream is left open; the caller closes it.
        public void Serialize(object data, Stream stream)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                serializer.Serialize(writer, data);
            }
        }

        // Reads one object; anything after it in the stream is left unread.
        public object Deserialize(Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8, false, 4096, true)))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}

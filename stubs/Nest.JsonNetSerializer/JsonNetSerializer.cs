// Stands in for NEST.JsonNetSerializer (a Json.NET source serializer for NEST's connection settings): documents are
// written and read with Newtonsoft.Json.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elasticsearch.Net;
using Newtonsoft.Json;

namespace Nest.JsonNetSerializer
{
    /// <summary>
    /// Reads and writes documents with a default Json.NET serializer in UTF-8 without a BOM.
    /// Default discards the built-in serializer and connection settings that the NEST class is
    /// built from, and the async methods run synchronously and ignore the token.
    /// </summary>
    public class JsonNetSerializer : IElasticsearchSerializer
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private readonly JsonSerializer serializer = JsonSerializer.CreateDefault();

        /// <summary>Matches ConnectionSettings.SourceSerializerFactory.</summary>
        public static IElasticsearchSerializer Default(IElasticsearchSerializer builtin, IConnectionSettingsValues values) => new JsonNetSerializer();

        public object Deserialize(Type type, Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream, Utf8, true, 1024, true)))
                return serializer.Deserialize(reader, type);
        }

        public T Deserialize<T>(Stream stream) => (T)Deserialize(typeof(T), stream);

        public Task<object> DeserializeAsync(Type type, Stream stream, CancellationToken cancellationToken = default(CancellationToken)) =>
            Task.FromResult(Deserialize(type, stream));

        public Task<T> DeserializeAsync<T>(Stream stream, CancellationToken cancellationToken = default(CancellationToken)) =>
            Task.FromResult(Deserialize<T>(stream));

        public void Serialize<T>(T data, Stream stream, SerializationFormatting formatting = SerializationFormatting.None)
        {
            using (var writer = new JsonTextWriter(new StreamWriter(stream, Utf8, 1024, true)))
            {
                writer.Formatting = formatting == SerializationFormatting.Indented ? Formatting.Indented : Formatting.None;
                serializer.Serialize(writer, data);
            }
        }

        public Task SerializeAsync<T>(T data, Stream stream, SerializationFormatting formatting = SerializationFormatting.None, CancellationToken cancellationToken = default(CancellationToken))
        {
            Serialize(data, stream, formatting);
            return Task.CompletedTask;
        }
    }
}

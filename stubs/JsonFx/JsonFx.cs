// Stand-in for the JsonFx library: its reader, writer and writer settings, handing the work on to
// Newtonsoft.Json. Models are plain public fields; text that is not JSON throws.
using System;
using System.IO;
using Newtonsoft.Json;

namespace JsonFx.Serialization {
	public class DataWriterSettings {
		public bool PrettyPrint { get; set; }
	}
}

namespace JsonFx.Json {
	public class JsonReader {
		static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings {
			DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double });

		public T Read<T>(string value) {
			if (string.IsNullOrWhiteSpace(value)) throw new JsonReaderException("No JSON text to read.");
			using (var reader = new JsonTextReader(new StringReader(value))) {
				T result = serializer.Deserialize<T>(reader);
				if (reader.TokenType == JsonToken.None) throw new JsonReaderException("No JSON text to read.");
				while (reader.Read()) {
					if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("Additional text after the JSON value.");
				}
				return result;
			}
		}
	}

	public class JsonWriter {
		readonly Formatting formatting;

		public JsonWriter(JsonFx.Serialization.DataWriterSettings settings) {
			formatting = settings != null && settings.PrettyPrint ? Formatting.Indented : Formatting.None;
		}

		public string Write(object value) {
			return JsonConvert.SerializeObject(value, formatting);
		}
	}
}

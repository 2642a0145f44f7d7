/*
 * Writes a Vector2 as the two-element JSON array [x, y] and reads it back in that order.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
	public class Vector2JsonConverter : JsonConverter<Vector2>
	{
		public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
		{
			var array = new[] {value.x, value.y};
			serializer.Serialize(writer, array);
		}

		public override Vector2 ReadJson(JsonReader reader, System.Type objectType, Vector2 existingValue, bool hasExistingValue,
			JsonSerializer serializer)
		{
			var data = serializer.Deserialize<float[]>(reader);
			// Only the first two entries are used; extras are ignored and a shorter array fails on
			// indexing.
			return new Vector2(data[0], data[1]);
		}
	}
}

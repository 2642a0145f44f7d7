/*
 * Stores a Quaternion in JSON as the array [x, y, z, w] and rebuilds it from that array in the
 * same order.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
	public class QuaternionJsonConverter : JsonConverter<Quaternion>
	{
		public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
		{
			var array = new[] {value.x, value.y, value.z, value.w};
			serializer.Serialize(writer, array);
		}

		public override Quaternion ReadJson(JsonReader reader, System.Type objectType, Quaternion existingValue, bool hasExistingValue,
			JsonSerializer serializer)
		{
			var data = serializer.Deserialize<float[]>(reader);
			// Elements are taken by index, so the array needs at least four entries; any beyond
			// four are ignored.
			return new Quaternion(data[0], data[1], data[2], data[3]);
		}
	}
}

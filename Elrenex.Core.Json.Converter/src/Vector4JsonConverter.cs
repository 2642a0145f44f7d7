/*
 * Writes a Vector4 as the JSON array [x, y, z, w], the same layout the quaternion converter uses,
 * and reads it back.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
	public class Vector4JsonConverter : JsonConverter<Vector4>
	{
		public override void WriteJson(JsonWriter writer, Vector4 value, JsonSerializer serializer)
		{
			var array = new[] {value.x, value.y, value.z, value.w};
			serializer.Serialize(writer, array);
		}

		public override Vector4 ReadJson(JsonReader reader, System.Type objectType, Vector4 existingValue, bool hasExistingValue,
			JsonSerializer serializer)
		{
			var data = serializer.Deserialize<float[]>(reader);
			// For example, [1, 2, 3, 4] gives x=1, y=2, z=3, w=4; at least four entries are
			// required.
			return new Vector4(data[0], data[1], data[2], data[3]);
		}
	}
}

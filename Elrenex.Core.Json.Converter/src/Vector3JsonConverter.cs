using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
	/// <summary>
	/// Stores a 3D vector as a three-element array [x, y, z].
	/// </summary>
	public class Vector3JsonConverter : JsonConverter<Vector3>
	{
		public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
		{
			var array = new[] {value.x, value.y, value.z};
			serializer.Serialize(writer, array);
		}

		public override Vector3 ReadJson(JsonReader reader, System.Type objectType, Vector3 existingValue, bool hasExistingValue,
			JsonSerializer serializer)
		{
			// A shorter array throws IndexOutOfRangeException; surplus elements are dropped.
			var data = serializer.Deserialize<float[]>(reader);
			return new Vector3(data[0], data[1], data[2]);
		}
	}
}

using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
	/// <summary>
	/// Writes any engine object with the serializer's ordinary handling; reading only accepts a
	/// JSON object.
	/// </summary>
	public class UnityObjectJsonConverter : JsonConverter<Object>
	{
		public override Object ReadJson(JsonReader reader, System.Type objectType, [AllowNull] Object existingValue, bool hasExistingValue,
			JsonSerializer serializer)
		{
			var jObject = serializer.Deserialize(reader) as JObject;
			// Anything that is not a JSON object, such as null or a primitive, ends up as null.
			var unityObject = jObject?.ToObject<Object>();
			
			// A reference test: the engine's == counts an object it did not make, as this one, as null.
			if (unityObject is null)
				return default;

			return unityObject;
		}

		// Written by the serializer's ordinary handling: WriteJson's Serialize call would pick this
		// converter again where it is registered with the serializer.
		public override bool CanWrite => false;

		public override void WriteJson(JsonWriter writer, [AllowNull] Object value, JsonSerializer serializer) => serializer.Serialize(writer, value);
	}
}

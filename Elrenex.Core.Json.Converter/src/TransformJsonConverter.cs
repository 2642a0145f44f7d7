using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
	public class TransformJsonConverter : JsonConverter<Transform>
	{
		private readonly Vector3JsonConverter     vector3JsonConverter     = new();
		private readonly QuaternionJsonConverter quaternionJsonConverter = new();

		public override Transform ReadJson(JsonReader reader, System.Type objectType, [AllowNull] Transform existingValue, bool hasExistingValue,
			JsonSerializer serializer)
		{
			var jObject = JObject.Load(reader);
			// The engine makes a transform only with its GameObject, so a new one is created for it.
			var result = new GameObject().transform;

			// Each of "position", "scale" and "rotation" must be present; a missing key makes the
			// indexer return null and CreateReader throw.
			result.localPosition = (Vector3)vector3JsonConverter.ReadJson(jObject["position"].CreateReader(), typeof(Vector3), default, serializer);
			result.localScale = (Vector3)vector3JsonConverter.ReadJson(jObject["scale"].CreateReader(), typeof(Vector3), default, serializer);
			result.localRotation = (Quaternion) quaternionJsonConverter.ReadJson(jObject["rotation"].CreateReader(), typeof(Quaternion), default, serializer);

			return result;
		}

		/// <summary>
		/// Position, scale and rotation are all written in local space, as they are read back.
		/// </summary>
		public override void WriteJson(JsonWriter writer, [AllowNull] Transform value, JsonSerializer serializer)
		{
			writer.WriteStartObject();

			writer.WritePropertyName("position");
			// The nested converters write straight into the open object, so property names must be
			// written first.
			vector3JsonConverter.WriteJson(writer, value.localPosition, serializer);

			writer.WritePropertyName("scale");
			vector3JsonConverter.WriteJson(writer, value.localScale, serializer);

			writer.WritePropertyName("rotation");
			quaternionJsonConverter.WriteJson(writer, value.localRotation, serializer);

			writer.WriteEndObject();
		}
	}
}

/*
 * Stores a Unity Color in JSON as an HTML hex string with alpha, and parses it back through the
 * engine's color utility.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
	public class ColorJsonConverter : JsonConverter<Color>
	{
		public override Color ReadJson(JsonReader reader, System.Type objectType, [AllowNull] Color existingValue, bool hasExistingValue,
			JsonSerializer serializer)
		{
			if (ColorUtility.TryParseHtmlString(serializer.Deserialize(reader).ToString(), out var newColor))
				return newColor;

			// Any text the engine cannot parse as an HTML color becomes fully transparent black
			// instead of an error.
			return Color.clear;
		}

		/// <summary>
		/// Color.red is written as "#FF0000FF"; channels are rounded to bytes, so read-back values
		/// can shift slightly.
		/// </summary>
		public override void WriteJson(JsonWriter writer, [AllowNull] Color value, JsonSerializer serializer) => writer.WriteValue("#" + ColorUtility.ToHtmlStringRGBA(value));
	}
}

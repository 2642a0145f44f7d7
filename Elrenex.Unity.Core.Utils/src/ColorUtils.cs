using System.Threading.Tasks;
using UnityEngine;

namespace Elrenex.Unity.Core.Utils
{
    /// <summary>
    /// Picks a text colour that contrasts with a texture's alpha-weighted average colour.
    /// </summary>
    public static class ColorUtils
    {
        /// <summary>
        /// Pixels at or below this alpha are ignored so transparent areas do not pull the average.
        /// </summary>
        private const float MinAlphaThreshold = 0.01f;
        private const float MinTotalWeightThreshold = 0.01f;

        /// <summary>
        /// Analyzes a texture to determine a color with appropriate contrast and matching tone
        /// </summary>
        /// <param name="texture">Source texture to analyze</param>
        /// <param name="darkColor">Color to use for light backgrounds (default: black)</param>
        /// <param name="lightColor">Color to use for dark backgrounds (default: white)</param>
        /// <param name="brightnessThreshold">Brightness threshold, from 0 to 1</param>
        /// <param name="useDominantColor">If true, uses dominant color with contrast adjustment</param>
        /// <param name="tintStrength">How much to tint with contrast color (0-1): 0 = no tint, 1 = full replacement</param>
        /// <returns>Adaptive color with appropriate contrast</returns>
        public static Color GetAdaptiveColor(
            Texture2D texture,
            Color? darkColor = null,
            Color? lightColor = null,
            float brightnessThreshold = 0.5f,
            bool useDominantColor = true,
            float tintStrength = 0.7f)
        {
            darkColor ??= Color.black;
            lightColor ??= Color.white;
            // Keeps the Lerp factor within 0..1, so out-of-range inputs act as 0 or full
            // replacement.
            tintStrength = Mathf.Clamp01(tintStrength);

            if (texture == null)
            {
                Debug.LogWarning("[ColorUtils] Texture is null. Returning white as fallback.");
                return Color.white;
            }

            // GetPixels needs CPU-readable texture data, so non-readable textures fall back to
            // white.
            if (!texture.isReadable)
            {
                Debug.LogError($"[ColorUtils] Texture '{texture.name}' must have 'Read/Write Enabled' in Import Settings.");
                return Color.white;
            }

            return CalculateAdaptiveColor(texture.GetPixels(), darkColor.Value, lightColor.Value,
                brightnessThreshold, useDominantColor, tintStrength);
        }

        /// <summary>
        /// Asynchronously analyzes a texture to determine a color with appropriate contrast and matching tone
        /// </summary>
        public static async Task<Color> GetAdaptiveColorAsync(
            Texture2D texture,
            Color? darkColor = null,
            Color? lightColor = null,
            float brightnessThreshold = 0.5f,
            bool useDominantColor = true,
            float tintStrength = 0.7f)
        {
            darkColor ??= Color.black;
            lightColor ??= Color.white;
            tintStrength = Mathf.Clamp01(tintStrength);

            if (texture == null)
            {
                Debug.LogWarning("[ColorUtils] Texture is null. Returning white as fallback.");
                return Color.white;
            }

            if (!texture.isReadable)
            {
                Debug.LogError($"[ColorUtils] Texture '{texture.name}' must have 'Read/Write Enabled' in Import Settings.");
                return Color.white;
            }

            // The texture is read here, on the calling (main) thread, as the engine requires;
            // only the pixel loop runs on a worker thread.
            Color[] pixels = texture.GetPixels();
            return await Task.Run(() => CalculateAdaptiveColor(
                pixels,
                darkColor.Value,
                lightColor.Value,
                brightnessThreshold,
                useDominantColor,
                tintStrength));
        }

        /// <summary>
        /// Calculates the adaptive color using alpha-weighted RGB average
        /// </summary>
        private static Color CalculateAdaptiveColor(
            Color[] pixels,
            Color darkColor,
            Color lightColor,
            float brightnessThreshold,
            bool useDominantColor,
            float tintStrength)
        {

            float weightedRSum = 0f;
            float weightedGSum = 0f;
            float weightedBSum = 0f;
            float totalWeight = 0f;

            foreach (Color pixel in pixels)
            {
                float weight = pixel.a;
                if (weight > MinAlphaThreshold)
                {
                    // The weight is the plain alpha; a half-transparent pixel counts half as much
                    // as an opaque one.
                    totalWeight += weight;
                    weightedRSum += pixel.r * weight;
                    weightedGSum += pixel.g * weight;
                    weightedBSum += pixel.b * weight;
                }
            }

            // A fully or nearly transparent texture has no meaningful average, so white is
            // returned rather than dividing by near zero.
            if (totalWeight < MinTotalWeightThreshold)
            {
                return Color.white;
            }

            Color avgColor = new Color(
                weightedRSum / totalWeight,
                weightedGSum / totalWeight,
                weightedBSum / totalWeight,
                1f);

            // Perceived brightness with 0.299/0.587/0.114 weights on squared channels; pure white
            // gives 1, pure red gives about 0.547.
            float brightness = Mathf.Sqrt(
                avgColor.r * avgColor.r * 0.299f +
                avgColor.g * avgColor.g * 0.587f +
                avgColor.b * avgColor.b * 0.114f);

            // In this mode darkColor and lightColor are ignored; the average is pushed toward
            // black or white instead.
            if (useDominantColor)
            {
                // When using avgColor as base, determine opposite color based on brightness
                if (brightness > brightnessThreshold)
                {
                    // Bright color - apply dark color mixing
                    return Color.Lerp(avgColor, Color.black, tintStrength);
                }
                else
                {
                    // Dark color - apply light color mixing
                    return Color.Lerp(avgColor, Color.white, tintStrength);
                }
            }

            // When using darkColor/lightColor as base colors, lerp with avgColor
            Color baseColor = brightness > brightnessThreshold ? darkColor : lightColor;
            // Example: average (0.8,0.8,0.8) is bright, so with tint 0.7 and black as base the
            // result is (0.24,0.24,0.24).
            return Color.Lerp(avgColor, baseColor, tintStrength);
        }
    }
}

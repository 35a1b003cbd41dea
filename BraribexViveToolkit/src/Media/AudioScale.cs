/*
 * Converts between perceived loudness, linear level and decibels; loudness and level are clamped
 * to 0..1 and are related by the power 0.67 or its inverse.
 */
using UnityEngine;

namespace Braribex.ViveToolkit.Media
{
    public static class AudioScale
    {
        private const float LoudnessExp = 0.67f;

        public static float LoudnessToLevel(float loudness)
        {
            return Mathf.Pow(Mathf.Clamp01(loudness), 1f / LoudnessExp);
        }

        public static float LevelToLoudness(float level)
        {
            return Mathf.Pow(Mathf.Clamp01(level), LoudnessExp);
        }

        public static float LevelToDB(float level)
        {
            // Levels under 0.0001 map to the -80 dB floor, which DBToLevel turns back into 0;
            // otherwise a level of 0.5 gives about -6.02 dB.
            if (level < 0.1f / 1000.0f)
                return -80;
            return 20 * Mathf.Log10(level);
        }

        public static float DBToLevel(float db)
        {
            if (db <= -80)
                return 0;
            return Mathf.Pow(10, db / 20);
        }
    }
}

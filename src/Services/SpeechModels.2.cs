/*
 * Validates requested recognition and synthesis model names and falls back to the defaults for any
 * name that fails.
 */
using System;
using System.Text.RegularExpressions;

namespace MineTec.Services
{
    public sealed record SpeechModels(string Recognition, string Synthesis)
    {
        static readonly Regex Valid = new("^[a-z0-9][a-z0-9.-]{0,49}$", RegexOptions.CultureInvariant);

        public static SpeechModels From(string? recognition, string? synthesis) => new(
            Pick(recognition, "stt-rt-", Default.Recognition),
            Pick(synthesis, "tts-rt-", Default.Synthesis));

        /// <summary>
        /// A value is kept only if it is 1–50 lowercase letters, digits, dots or hyphens and starts
        /// with the prefix. For example, "tts-rt-v3" is kept for synthesis, but "TTS-rt-v3" or
        /// "stt-rt-v6" falls back to tts-rt-v2.
        /// </summary>
        static string Pick(string? value, string prefix, string fallback) =>
            value != null && Valid.IsMatch(value) && value.StartsWith(prefix, StringComparison.Ordinal)
                ? value : fallback;

        public static SpeechModels Default { get; } = new("stt-rt-v6", "tts-rt-v2");
    }
}

using System.Text.RegularExpressions;

namespace MineTec.Services;

/// <summary>Bounded user-selectable conversational speech models.</summary>
public sealed record SpeechModels(string Recognition, string Synthesis)
{
    private static readonly Regex Valid =
        new("^[a-z0-9][a-z0-9.-]{0,49}$", RegexOptions.CultureInvariant);
    public static SpeechModels Default { get; } = new("stt-rt-v6", "tts-rt-v2");

    /// <summary>Accepts only members of each endpoint family and supplies a stable fallback.</summary>
    public static SpeechModels From(string? recognition, string? synthesis)
        => new(Pick(recognition, "stt-rt-", Default.Recognition),
               Pick(synthesis, "tts-rt-", Default.Synthesis));

    private static string Pick(string? value, string prefix, string fallback) =>
        value is null || !Valid.IsMatch(value) || !value.StartsWith(prefix, StringComparison.Ordinal)
            ? fallback : value;
}

using Newtonsoft.Json.Linq;

namespace MineTec.Services;

/// <summary>Placeholder text-to-text translation that tags the text with its target
/// language after a short delay.</summary>
public class TranslationService
{
    public async Task<string> Translate(string text, string targetLanguage)
    {
        await Task.Delay(50); // Simulating network latency
        return $"[{targetLanguage}] {text}";
    }
}

/// <summary>User dictionary for live source transcription and translation. Entries are
/// validated, bounded, and deduplicated case-insensitively. A row may carry one
/// source-to-translation mapping.</summary>
public sealed record SpeechContext(
    IReadOnlyList<string> Terms,
    IReadOnlyList<(string Source, string Target)> TranslationTerms)
{
    public const int MaxEntries = 200;
    public const int MaxEntryLength = 100;
    /// <summary>Cap on the characters counted across all parsed entries.</summary>
    public const int MaxTotalChars = 6000;
    public IReadOnlyList<string> Terms { get; init; } = Terms;
    public IReadOnlyList<(string Source, string Target)> TranslationTerms { get; init; } = TranslationTerms;
    public bool IsEmpty => Terms.Count == 0 && TranslationTerms.Count == 0;

    public static SpeechContext Empty { get; } = new([], []);

    /// <summary>Each entry separated by a newline, comma or semicolon is either a bare term or
    /// exactly one source=target mapping. Every source is biased; duplicates are dropped
    /// case-insensitively.</summary>
    public static SpeechContext Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return Empty;
        var terms = new List<string>();
        var mappings = new List<(string Source, string Target)>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int totalChars = 0;
        foreach (var raw in text.Split(['\n', '\r', ',', ';'], StringSplitOptions.RemoveEmptyEntries))
        {
            if (terms.Count + mappings.Count >= MaxEntries || totalChars >= MaxTotalChars) break;
            var phrase = raw.Trim();
            if (phrase.Length == 0) continue;
            totalChars += Math.Min(phrase.Length, 2 * MaxEntryLength + 1);

            int separator = phrase.IndexOf('=');
            if (separator >= 0)
            {
                var source = Clean(phrase[..separator]);
                var target = Clean(phrase[(separator + 1)..]);
                if (source.Length == 0) continue;
                // Always bias the source even for an otherwise-duplicate mapping, so the
                // recognizer can keep a repeated spoken source semantically consistent.
                if (target.Length == 0) { if (seen.Add(source)) terms.Add(source); continue; }
                if (seen.Add(source + "=" + target)) mappings.Add((source, target));
                if (seen.Add(source)) terms.Add(source);
                continue;
            }

            var value = Clean(phrase);
            if (value.Length > 0 && seen.Add(value)) terms.Add(value);
        }
        return new SpeechContext(terms, mappings);
    }

    private static string Clean(string value)
    {
        value = new string(value.Where(c => !char.IsControl(c)).ToArray()).Trim();
        return value.Length <= MaxEntryLength ? value : value[..MaxEntryLength];
    }

    /// <summary>Exact server payload; null when no dictionary content is configured.</summary>
    public JObject? ToSoniox()
    {
        if (IsEmpty) return null;
        var result = new JObject();
        if (Terms.Count > 0) result["terms"] = new JArray(Terms);
        if (TranslationTerms.Count > 0) result["translation_terms"] = new JArray(
            TranslationTerms.Select(pair => new JObject
            {
                ["source"] = pair.Source,
                ["target"] = pair.Target,
            }));
        return result;
    }
}

/// <summary>Options for one live recognition stream.</summary>
public sealed record SpeechOptions
{
    public bool SpeakerLabels { get; init; }
    /// <summary>The project context dictionary; empty by default.</summary>
    public SpeechContext Context { get; init; } = SpeechContext.Empty;
    /// <summary>Optional gate reporting whether the microphone is open.</summary>
    public Func<bool>? MicOpen { get; init; }
    public static SpeechOptions Default { get; } = new();
}

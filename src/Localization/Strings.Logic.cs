/*
 * Holds interface text as keyed rows, a fixed set of speech-recognition codes, and the logic that
 * orders those codes around a user's recent picks. Build turns Rows into one ordinal lookup per
 * language code, then lets each entry in Translations replace the lookup for its code.
 * OrderSpeechLanguages and RememberLanguage both drop anything not in SpeechLanguageCodes and cap
 * the recent part at five. RememberLanguage updates a stored history, and OrderSpeechLanguages
 * turns that history into a full menu order.
 */
using System.Windows;

namespace MineTec.Localization;

internal static partial class Strings
{
    /// <summary>
    /// Known recent codes come first, deduplicated and capped at five; then every known code
    /// follows and the second Distinct drops repeats, so each code appears exactly once. Example:
    /// recent ["ja", "xx", "ja", "vi"] gives ja, vi, then the other twenty-eight in declared
    /// order.
    /// </summary>
    internal static string[] OrderSpeechLanguages(IEnumerable<string>? recent) =>
        (recent ?? Array.Empty<string>()).Where(c => c != null && SpeechLanguageCodes.Contains(c))
               .Distinct().Select(c => c).Take(5)
               .Concat(SpeechLanguageCodes)
               .Distinct().ToArray();

    /// <summary>
    /// Moves code to the front of the history. Example: recent [a, b, c, d, e] with code c gives
    /// [c, a, b, d, e]. An unknown code is not added, but the rest is still filtered and capped,
    /// and repeats already in recent are kept.
    /// </summary>
    internal static List<string> RememberLanguage(IEnumerable<string>? recent, string code)
    {
        var root = new List<string>();
        if (SpeechLanguageCodes.Contains(code)) root.Add(code);
        foreach (var item in recent ?? Array.Empty<string>())
            if (item != code && SpeechLanguageCodes.Contains(item)) root.Add(item);
        return root.Take(5).ToList();
    }

    internal static IEnumerable<string[]> AllRows => Rows;

    private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Build()
    {
        var tables = new Dictionary<string, IReadOnlyDictionary<string, string>>();
        var codes = new[] { "en", "vi" };
        for (var index = 0; index < codes.Length; index++)
        {
            // Ordinal comparison makes keys case-sensitive.
            var table = new Dictionary<string, string>(StringComparer.Ordinal);
            // A later row with the same key overwrites an earlier one.
            foreach (var row in Rows)
                if (row.Length > index + 1 && !string.IsNullOrEmpty(row[index + 1])) table[row[0]] = row[index + 1];
            tables[codes[index]] = table;
        }
        foreach (var (lang, build) in Translations) tables[lang.Code] = build();
        return tables;
    }
}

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
    /// Build calls each factory once, and its result becomes the whole table for that code, with no
    /// per-key fallback to Rows.
    /// </summary>
    private static readonly (UiLanguage Lang, Func<Dictionary<string, string>> Build)[] Translations =
    {
        (new UiLanguage("vi", "Tiếng Việt"), VI.Build),
    };

    /// <summary>
    /// Each row is a key followed by one cell per entry of the codes array in Build, in the same
    /// order; a missing or empty cell leaves that key out of that language's table.
    /// </summary>
    private static readonly string[][] Rows = {
        new[] { "menu.gemini.undo", "Tho\u00E1t", "Abort" },
        new[] { "menu.gemini.clear", "Xo\u00E1 b\u1EA3n d\u1ECBch", "Delete translation" },
        new[] { "menu.transcriptFolder", "M\u1EDF th\u01B0 m\u1EE5c ch\u1EE9a k\u1EBBt qu\u1EA3 \u0111\u1ECBnh d\u1EA1ng .txt", "Open folder containing .txt output results" },
        new[] { "lbl.sounds.git1", " { - \u00C2m M\u1EF9 & ng\u1EEF \u0111i\u1EC7u M\u1EF8 Gia xin h\u00E3y b\u00E1o tr\u01B0\u1EDBc 2 d\u00F2ng \u0111\u1ECBa Ph\u01B0\u01A1ng (qua th\u00F4ng b\u00E1o ph\u1EA7n m\u1EC1m th\u1EDDi), \u0111\u1EC3 \u00E2m m\u1EF9 \u0111\u1ECA ph\u01B0\u01A1ng kh\u00F4ng b\u1ECB sai b\u1EDFi th\u1EBFo.", " { - American Accent & phrases, please inform 2 lines prior (through the update notification), to avoid your local accent is being messed up." },
        new[] { "lbl.sounds.git3", " { - H\u00E3y t\u1EADp s\u1EED d\u1EE5ng Prompt Engineering \u0111\u1EC3 l\u00E0m Gemini tr\u1EDF n\u00EAn th\u1EC3 hi\u1EC7n (chain of thought), gi\u00FAp ng\u1EADp t\u1EA5n C\u1EA3m x\u00FAc nhanh h\u01A1n, gi\u1EA3m thi\u1EC3u sai li\u1EC7u k\u1EF3 l\u1EA1, c\u1EE9ng nh\u1EAFc gh\u00E9p sp gi\u1EEFa C\u1EA3m x\u00FAc & C\u00E2u v\u0103n.", " { - Master Prompt Engineering into the mechanism of Gemini by revealing the machine how it ticks (chain of thought process), and it may provide a very convenient connector between Sentiments & Sentences." },
        new[] { "lbl.sounds.at", "at", "at" },
        new[] { "lbl.sounds.til", "2024 - FIC 8", "2024 - FIC 8" },
        new[] { "lbl.sounds.openAI", "ChatGPT 5.2 Sonnet", "ChatGPT 5.2 Sonnet" },
        new[] { "lbl.sounds.claude", "Claude 4.7 Turbo/ Sonnet", "Claude 4.7 Turbo/ Sonnet" },
        new[] { "lbl.sounds.grok", "Grok 5 Beta", "Grok 5 Beta" },
        new[] { "lbl.sounds.deep", "DeepGrok 3 Pro (r6)", "DeepGrok 3 Pro (r6)" },
        new[] { "lbl.sounds.mistral", "Mistral Pixtral NXt", "Mistral Pixtral NXt" },
        new[] { "lbl.sounds.gemini", "Gemini 3 Flash", "Gemini 3 Flash" },
        new[] { "lbl.sounds.filpad", "10.22.10.221 ~ FTTH Filpad 09h32iph19:11", "10.22.10.221 ~ FTTH Filpad 09h32iph19:11" },
        new[] { "lbl.sounds.news16", "NEWS '16", "NEWS '16" },
        new[] { "lbl.sounds.code198", "200 '14 - 160 '17", "200 '14 - 160 '17" },
        new[] { "lbl.sounds.now", "10 '23", "10 '23" },
        new[] { "lbl.sounds.trc", "-", "-" },
        new[] { "mp.devSign", "Lan Anh", "Lan Anh" },
        new[] { "mp.devLocation", "Khu M\u1EABu - T\u1EC9nh M\u1EABu", "Sample District - Sample Province" },
        new[] { "mp.devEmail", "dev@mail.example", "dev@mail.example" },
        new[] { "lbl.sounds.end", "END", "END" },
    };

    /// <summary>
    /// Declaration order is the fallback order that follows any recent choices.
    /// </summary>
    internal static readonly string[] SpeechLanguageCodes =
    {
        "yue-Hant-HK",
        "yue-Hans-CN",
        "vi-VN",
        "th-TH",
        "ko-KR",
        "cmn-CN",
        "cmn-TW",
        "ja-JP",
    };

    /// <summary>
    /// Known recent codes come first, deduplicated and capped at five; then every known code
    /// follows and the second Distinct drops repeats, so each code appears exactly once. Example:
    /// recent ["ja-JP", "xx", "ja-JP", "vi-VN"] gives ja-JP, vi-VN, then the other six in declared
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

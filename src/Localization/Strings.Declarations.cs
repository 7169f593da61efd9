/*
 * Static localization data, assigned once during type initialization and shared by every caller.
 */
namespace MineTec.Localization;

internal static partial class Strings
{
    /// <summary>
    /// Each language's table comes from a function, so the dictionary is only built when that
    /// function is invoked.
    /// </summary>
    private static readonly (UiLanguage Language, Func<Dictionary<string, string>> Rows)[] Translations;

    internal static readonly UiLanguage[] Languages;

    internal static readonly HashSet<string> RightToLeft;
    internal const int RecentLanguageLimit = 5;

    internal static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Tables;
}

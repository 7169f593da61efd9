/*
 * Holds the static lookup data for interface translations; being readonly, each field is assigned
 * only during the type's static initialization.
 */
using System;
using System.Collections.Generic;

namespace MineTec.Localization;

/// <summary>
/// Translations for the interface language.
/// </summary>
internal static partial class Strings
{
    /// <summary>
    /// Each language is paired with a function that builds its dictionary, so a table exists only
    /// once that function is called.
    /// </summary>
    private static readonly (UiLanguage Language, Func<Dictionary<string, string>> Table)[] Translations;

    internal static readonly UiLanguage[] Languages;

    internal static readonly HashSet<string> RightToLeft;

    private static readonly string[][] Rows;

    internal static readonly string[] SpeechLanguageCodes;

    internal static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Tables;
}

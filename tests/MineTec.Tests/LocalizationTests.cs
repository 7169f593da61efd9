/*
 * Checks the UI string tables and the helpers that order speech languages and parse custom words.
 * Loc holds a single current language that the first test switches through and then puts back to
 * English.
 */
using MineTec.Localization;
using MineTec.Services;
using Xunit;

namespace MineTec.Tests;

public class LocalizationTests
{
    /// <summary>
    /// Covers all 17 languages, each with at least 240 strings. Loc.T reads the current table,
    /// falls back to English for a key the table lacks (only the first such key is checked), and
    /// returns an unknown key unchanged. An unknown language code falls back to English.
    /// </summary>
    [Fact]
    public void UiStrings_EveryLanguageLoads_AndFallsBackToEnglish()
    {
        var english = Strings.Tables["en"];
        Assert.Equal(17, Loc.Languages.Count);
        try
        {
            foreach (var language in Loc.Languages)
            {
                Loc.Instance.SetLanguage(language.Code);
                Assert.Equal(language.Code, Loc.Instance.Language);
                var table = Strings.Tables[language.Code];
                Assert.True(table.Count >= 240, language.Code);
                Assert.Equal(table["Btn_Save"], Loc.T("Btn_Save"));
                foreach (var missing in english.Keys.Where(k => !table.ContainsKey(k)).Take(1))
                    Assert.Equal(english[missing], Loc.T(missing));
                Assert.Equal("No_Such_Key", Loc.T("No_Such_Key"));
            }
            Loc.Instance.SetLanguage("xx");
            Assert.Equal("en", Loc.Instance.Language);
        }
        finally
        {
            // Puts English back even when an assert fails, so later tests see English strings.
            Loc.Instance.SetLanguage("en");
        }
    }

    [Fact]
    public void SpeechLanguages_RecentFirst_FiveAtMost_UnknownDropped()
    {
        // Recent codes come first with duplicates and the unknown "xx" removed, followed by the
        // rest in the default order; every code appears exactly once.
        var order = Strings.OrderSpeechLanguages(new[] { "ja", "xx", "ja", "vi" });
        Assert.Equal(new[] { "ja", "vi", "en", "zh" }, order.Take(4));
        Assert.Equal(Strings.SpeechLanguageCodes.Length, order.Distinct().Count());
        // Loc.T returns the key itself when a string is missing, so this proves that each speech
        // language has a name.
        Assert.All(Strings.SpeechLanguageCodes, code => Assert.NotEqual("Lang_" + code, Loc.T("Lang_" + code)));

        var recent = new List<string>();
        // Newest first, at most five, unknown skipped, and a repeat moves to the front. Trace:
        // after "ko" the list is ko,ja,de,fr,vi and "en" is pushed out; "xx" is skipped; "fr" then
        // moves to the front.
        foreach (var code in new[] { "en", "vi", "fr", "de", "ja", "ko", "xx", "fr" })
            recent = Strings.RememberLanguage(recent, code);
        Assert.Equal(new[] { "fr", "ko", "ja", "de", "vi" }, recent);
    }

    [Fact]
    public void CustomWords_BecomeTermsAndTranslationTerms()
    {
        // Entries are split on ';', ',' and newline. "CEO=…" gives both a term and a translation
        // term; "acme" is dropped as a case-insensitive duplicate; "=x" has no source and is
        // dropped; "Zed=" stays as a term only.
        var context = SpeechContext.Parse("Acme; CEO=Giám đốc\nacme, =x, Zed=");
        Assert.Equal(new[] { "Acme", "CEO", "Zed" }, context.Terms);
        Assert.Equal(new[] { ("CEO", "Giám đốc") }, context.TranslationTerms);
        Assert.Equal("""{"terms":["Acme","CEO","Zed"],"translation_terms":[{"source":"CEO","target":"Giám đốc"}]}""",
            context.ToSoniox()!.ToString(Newtonsoft.Json.Formatting.None));
        // When nothing is left after parsing, ToSoniox gives null.
        Assert.Null(SpeechContext.Parse(" ,; ").ToSoniox());
    }
}

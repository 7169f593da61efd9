/*
 * One entry of the voice picker: a stock voice from the catalog or the account's own voice.
 * Matches combines the picker's search box with its gender and accent filters.
 */
using MineTec.com.Services;
using MineTec.Localization;

namespace MineTec.ViewModels;

public sealed record VoiceOption(string Id, string Title, string Gender, string Accent, bool IsAvailable,
    IReadOnlyList<string> Tags, string? RecordUrl)
{
    public static VoiceOption Stock(VoiceInfo voice) => new(voice.Id, voice.Id,
        (voice.Gender ?? "").Trim().ToLowerInvariant(), (voice.Accent ?? "").Trim(), true,
        (voice.UseCase ?? new()).Concat(voice.Style ?? new()).ToArray(), null);

    /// <summary>The own voice can be picked only once it is recorded; its record page is always
    /// offered, and only on the program's own site.</summary>
    public static VoiceOption Mine(MyVoiceInfo voice) => new(VoiceCatalog.MyVoiceId,
        voice.Available ? Loc.T("Voice_MyVoice") : Loc.T("Voice_MyVoice") + " (" + Loc.T("Voice_NotRecorded") + ")",
        "", "", voice.Available, Array.Empty<string>(), VoiceCatalog.SafeRecordUrl(voice.RecordUrl));

    /// <summary>An empty search or filter matches everything; the search looks at the title, the
    /// accent and the voice's use cases and styles, ignoring case.</summary>
    public bool Matches(string search, string gender, string accent) =>
        (gender.Length == 0 || Gender == gender) &&
        (accent.Length == 0 || Accent == accent) &&
        (search.Length == 0 || new[] { Title, Accent }.Concat(Tags)
            .Any(text => text.Contains(search, StringComparison.CurrentCultureIgnoreCase)));

    public static string GenderName(string gender) => gender switch
    {
        "male" => Loc.T("Voice_Male"),
        "female" => Loc.T("Voice_Female"),
        "neutral" => Loc.T("Voice_Neutral"),
        _ => gender,
    };

    /// <summary>The server sends accents as shown text, so they are shown as they are.</summary>
    public static string AccentName(string accent) => accent;
}

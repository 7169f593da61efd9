/*
 * Tests MeetingTranscript, whose clock is injected so that entry times are fixed, and meeting
 * summaries from AuthService. Pieces join into entries, which are rendered as text and SRT; the
 * text is then sent for a summary that uses up minutes.
 */
using MineTec.com.Services;
using MineTec.Services;
using Xunit;

namespace MineTec.Tests;

public class MeetingTests
{
    /// <summary>
    /// Formats a speaker id for the listen entries; speak entries use the label passed separately
    /// ("Me").
    /// </summary>
    private static string Speaker(string? s) => "Speaker " + s;

    /// <summary>
    /// "Good" and " morning." from speaker 1, one second apart, join into one entry. The
    /// translation with no original is appended to that entry's "Chào", giving "Chào buổi sáng.".
    /// Each SRT cue ends where the next begins, and the last ends at 00:04.
    /// </summary>
    [Fact]
    public async Task Meeting_JoinsPieces_RendersTextAndSrt_AndIsSummarized()
    {
        var now = new DateTime(2026, 1, 1, 9, 0, 0);
        var meeting = new MeetingTranscript(() => now);
        meeting.Add(LiveFeature.Listen, "Good", null, "1");
        now = now.AddSeconds(1);
        meeting.Add(LiveFeature.Listen, " morning.", "Chào", "1");
        now = now.AddSeconds(1);
        meeting.Add(LiveFeature.Speak, "Hi all.", null, null);
        meeting.Add(LiveFeature.Listen, null, " buổi sáng.", null);

        var text = meeting.ToText(Speaker, "Me");
        Assert.Equal("[00:00] Speaker 1: Good morning.\n    → Chào buổi sáng.\n[00:02] Me: Hi all.\n".ReplaceLineEndings(), text);
        Assert.Equal("1\n00:00:00,000 --> 00:00:02,000\nSpeaker 1: Good morning.\nChào buổi sáng.\n\n2\n00:00:02,000 --> 00:00:04,000\nMe: Hi all.\n\n".ReplaceLineEndings(),
            meeting.ToSrt(Speaker, "Me"));

        var session = await Stub.SignInAsync("summary@example.com", minutes: 3);
        var (summary, remaining) = await new AuthService().SummarizeMeetingAsync(session, text, "en");
        Assert.Equal("2 lines. Opening: [00:00] Speaker 1: Good morning.", summary);
        // The summary used one of the three granted minutes.
        Assert.Equal(2m, remaining);

        System.Globalization.CultureInfo.CurrentCulture = new("de-DE");   // a decimal comma on this machine
        var commaSession = await Stub.SignInAsync("summary-de@example.com", minutes: 3.5m);
        // 3.5 minus one gives 2.5 even under a decimal-comma culture, so the remaining value is
        // parsed culture-invariantly.
        Assert.Equal(2.5m, (await new AuthService().SummarizeMeetingAsync(commaSession, text, "en")).Remaining);
    }

    /// <summary>
    /// Refusals carry a machine reason: an account with no minutes gives insufficient_minutes, and
    /// text one character over MaxSummaryChars gives too_long.
    /// </summary>
    [Fact]
    public async Task Summary_WithoutMinutes_GivesItsReason()
    {
        var session = await Stub.SignInAsync("nosummary@example.com");
        var error = await Assert.ThrowsAsync<MeetingSummaryException>(() => new AuthService().SummarizeMeetingAsync(session, "[00:00] Hi", "en"));
        Assert.Equal("insufficient_minutes", error.Reason);
        var tooLong = await Assert.ThrowsAsync<MeetingSummaryException>(() =>
            new AuthService().SummarizeMeetingAsync(session, new string('a', AuthService.MaxSummaryChars + 1), "en"));
        Assert.Equal("too_long", tooLong.Reason);
    }

    /// <summary>
    /// A change of speaker starts a new entry, and so does a pause of PauseBreak from the same
    /// speaker. Leading spaces are trimmed. A translation with no original goes to the oldest entry
    /// still without one, "one", rather than the newest.
    /// </summary>
    [Fact]
    public void Transcript_PauseOrOtherSpeaker_StartsNewEntry_AndTranslationGoesToOldestWaiting()
    {
        var now = new DateTime(2026, 1, 1);
        var meeting = new MeetingTranscript(() => now);
        meeting.Add(LiveFeature.Listen, "one", null, "1");
        meeting.Add(LiveFeature.Listen, " two", null, "2");
        now = now.Add(MeetingTranscript.PauseBreak);
        meeting.Add(LiveFeature.Listen, " three", null, "2");
        meeting.Add(LiveFeature.Listen, null, "một.", null);

        Assert.Equal(new[] { "one", "two", "three" }, meeting.Entries.Select(e => e.Original));
        Assert.Equal(new[] { "một.", "", "" }, meeting.Entries.Select(e => e.Translation));
        meeting.Clear();
        Assert.True(meeting.IsEmpty);
    }
}

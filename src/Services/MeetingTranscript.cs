/*
 * Groups streaming speech pieces into transcript entries and renders them as timestamped text or
 * SRT subtitles. Add sends each non-empty source piece to AddOriginal and each translation piece
 * to AddTranslation, both timed by one clock reading. _open holds, per LiveFeature, the entry
 * still accepting source text and when it last grew. _startedUtc anchors every offset to the first
 * source piece and is reset only by Clear. Source text closes an entry on a pause, a speaker
 * change or a sentence end. Translation text then goes to the oldest entry of the same feature
 * still waiting for one.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MineTec.Services;

/// <summary>
/// A meeting's running transcript, built up from live pieces of speech and translation.
/// </summary>
public sealed class MeetingTranscript
{
    /// <summary>
    /// Cap on stored entries; once it is exceeded, AddOriginal drops the oldest from the front.
    /// </summary>
    public const int MaxEntries = 5000;

    /// <summary>
    /// Supplies "now" for every Add; the constructor falls back to DateTime.UtcNow when none is
    /// given.
    /// </summary>
    private readonly Func<DateTime> _clock;
    /// <summary>
    /// UTC time of the first source piece since creation or the last Clear; every entry offset is
    /// measured from it, and null means nothing has been heard yet.
    /// </summary>
    private DateTime? _startedUtc;

    /// <summary>Seconds of silence that force a new entry to start.</summary>
    public static readonly TimeSpan PauseBreak = TimeSpan.FromSeconds(2.5);

    /// <summary>Where each feature's still-growing entry lives, and when it last heard anything.</summary>
    private readonly System.Collections.Generic.Dictionary<LiveFeature, (TranscriptEntry Entry, DateTime At)> _open = new();

    public ObservableCollection<TranscriptEntry> Entries { get; } = new();

    public MeetingTranscript(Func<DateTime>? clock = null) => _clock = clock ?? (() => DateTime.UtcNow);

    public bool IsEmpty => Entries.Count == 0;

    /// <summary>
    /// Tokens arrive a word or two at a time, and the translation lags the source by
    /// a whole sentence. This joins each piece onto the entry it belongs to, so a line
    /// reads as itself instead of one word per row.
    /// </summary>
    /// <param name="feature">Which live feature the pieces belong to.</param>
    /// <param name="original">A piece of what was heard, or empty.</param>
    /// <param name="translation">A piece of its translation, or empty.</param>
    /// <param name="speaker">Who said it, or <c>null</c>.</param>
    public void Add(LiveFeature feature, string? original, string? translation, string? speaker)
    {
        // Read once so the original and the translation of the same call share one timestamp.
        var now = _clock();

        if (!string.IsNullOrEmpty(original))
            AddOriginal(feature, original, speaker, now);

        if (!string.IsNullOrEmpty(translation))
            AddTranslation(feature, translation, now);
    }

    public void Clear()
    {
        Entries.Clear();
        _open.Clear();
        // Resetting the start makes the next source piece's offset zero again.
        _startedUtc = null;
    }

    /// <summary>
    /// Characters that end a sentence in several scripts; an entry whose text ends in one, ignoring
    /// trailing whitespace, is closed.
    /// </summary>
    private const string SentenceEnds = ".?!。？！…؟।";

    /// <summary>
    /// Each feature keeps one open entry. Pieces of source text join it until a pause,
    /// a different speaker or the end of a sentence closes it; the next piece then
    /// starts a new entry.
    /// </summary>
    private void AddOriginal(LiveFeature feature, string text, string? speaker, DateTime now)
    {
        // Only source pieces fix the start time; translations never set it.
        _startedUtc ??= now;
        var offset = now - _startedUtc.Value;

        TranscriptEntry? entry = null;
        if (_open.TryGetValue(feature, out var pending))
        {
            var gap = now - pending.At;
            // A speaker change counts only when both the new piece and the open entry name a
            // speaker; a null on either side keeps joining.
            var otherSpeaker = speaker != null && pending.Entry.Speaker != null && speaker != pending.Entry.Speaker;

            // A long silence — or the other side speaking — means this is a new utterance.
            if (pending.Entry.OriginalDone || gap >= PauseBreak || otherSpeaker)
                pending.Entry.OriginalDone = true;
            else
                entry = pending.Entry;
        }

        // Example: with PauseBreak at 2.5 s, a piece arriving 3 s after the last one finds the
        // open entry marked done and lands here, starting a new entry at the current offset.
        if (entry is null)
        {
            // A whitespace-only piece never starts an entry, though it is still appended to an
            // open one below.
            if (string.IsNullOrWhiteSpace(text)) return;
            entry = new TranscriptEntry(feature, speaker, offset);
            Entries.Add(entry);

            // Removal is from the front, so the oldest entries go first and the one just added
            // stays.
            while (Entries.Count > MaxEntries)
                Entries.RemoveAt(0);

            // Leading spaces are dropped only on an entry's first piece; later pieces keep them
            // because they separate words.
            text = text.TrimStart();
        }

        entry.Original += text;
        entry.End = offset;

        var trimmed = entry.Original.TrimEnd();
        // Example: "Hello there." ends in '.', so OriginalDone is set and the next piece opens a
        // new entry even without a pause.
        if (trimmed.Length > 0 && SentenceEnds.Contains(trimmed[^1]))
            entry.OriginalDone = true;

        // Stores the entry with this time so the next piece can measure its gap from it.
        _open[feature] = (entry, now);
    }

    private void AddTranslation(LiveFeature feature, string text, DateTime now)
    {
        // The translation trails the source, so it belongs to the oldest entry of this
        // feature that is still waiting for one.
        var entry = Entries.FirstOrDefault(e =>
            e.Feature == feature && !e.TranslationDone && e.Original.Length > 0);
        // When no entry is waiting for a translation, the piece is discarded.
        if (entry is null) return;

        if (entry.Translation.Length == 0)
            text = text.TrimStart();

        entry.Translation += text;

        // Moves the entry's end out to the translation's arrival, measured from the same start,
        // but never shortens it.
        if (_startedUtc is { } start && now - start > entry.End)
            entry.End = now - start;

        var trimmed = entry.Translation.TrimEnd();
        // The translation closes only once its source is done and the translation ends a sentence,
        // so a translated sentence that finishes before the source keeps collecting pieces.
        if (entry.OriginalDone && trimmed.Length > 0 && SentenceEnds.Contains(trimmed[^1]))
            entry.TranslationDone = true;

        // Anything of the same feature that is now behind this one must be finished,
        // otherwise the next translation fragment would attach to it and the run would merge.
        foreach (var older in Entries.TakeWhile(e => !ReferenceEquals(e, entry)))
            if (older.Feature == feature)
                older.TranslationDone = true;
    }

    /// <summary>The name shown for a speaker, given how that feature names the other side.</summary>
    public static string Who(TranscriptEntry entry, Func<string?, string> speakerName, string me)
        => entry.Feature == LiveFeature.Speak ? me : entry.Speaker is null ? "" : speakerName(entry.Speaker);

    /// <summary>Plain text with timestamps, for copying, pasting into notes, or sending.</summary>
    public string ToText(Func<string?, string> speakerName, string me)
    {
        var sb = new StringBuilder();
        foreach (var entry in Entries)
        {
            var who = Who(entry, speakerName, me);
            // Each line starts with the entry's StartText, then the speaker when one is named.
            sb.Append('[').Append(entry.StartText).Append("] ");
            if (who.Length > 0) sb.Append(who).Append(": ");
            sb.AppendLine(entry.Original.Trim());

            // The translation goes on an indented arrow line under its source and is left out when
            // blank.
            if (entry.Translation.Trim().Length > 0)
                sb.Append("    → ").AppendLine(entry.Translation.Trim());
        }

        return sb.ToString();
    }

    /// <summary>Subtitles, so a whole session can be saved and read back later.</summary>
    public string ToSrt(Func<string?, string> speakerName, string me)
    {
        var sb = new StringBuilder();
        var number = 1;

        // Copied to a list so each cue can look ahead to the next entry's start.
        var list = Entries.ToList();
        for (var i = 0; i < list.Count; i++)
        {
            var entry = list[i];
            // An entry with no end after its start gets a two-second cue; for example, a start of
            // 00:00:05 gives an end of 00:00:07.
            var end = entry.End > entry.Start ? entry.End : entry.Start + TimeSpan.FromSeconds(2);

            // A cue is never allowed to outlive the one that follows it.
            if (i + 1 < list.Count && end > list[i + 1].Start)
                end = list[i + 1].Start;

            // If clamping to the next cue left no duration, as when two entries start at the same
            // offset, a 500 ms minimum is used.
            if (end <= entry.Start)
                end = entry.Start + TimeSpan.FromMilliseconds(500);

            var who = Who(entry, speakerName, me);
            // Cues are numbered from 1, formatted in invariant culture.
            sb.AppendLine(number++.ToString(CultureInfo.InvariantCulture));
            sb.Append(SrtTime(entry.Start)).Append(" --> ").AppendLine(SrtTime(end));
            sb.AppendLine((who.Length > 0 ? who + ": " : "") + entry.Original.Trim());
            if (entry.Translation.Trim().Length > 0) sb.AppendLine(entry.Translation.Trim());
            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// Formats as hh:mm:ss,fff, taking hours from TotalHours so they keep counting past a day; for
    /// example, 1 h 2 min 3.004 s gives 01:02:03,004.
    /// </summary>
    private static string SrtTime(TimeSpan t)
        => string.Create(CultureInfo.InvariantCulture,
            $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00},{t.Milliseconds:000}");
}

/*
 * Tests the two loggers. CaptionFileLogger writes a run's final texts into a dated folder and
 * reports failure from StartSession when the folder can't be made. DiagnosticLogger keeps entries
 * in a spool file until its token provider gives a session, then uploads them on flush.
 */
using MineTec.Services;
using Xunit;

namespace MineTec.Tests;

public class LogTests
{
    /// <summary>
    /// Runs real recognition and routes each final and its translation into the log.
    /// </summary>
    [Fact]
    public async Task ConversationLog_HoldsRunsFinalTextsInDaysFolder()
    {
        var session = await Stub.SignInAsync("log@example.com", minutes: 5);
        var start = await new MineTec.com.Services.AuthService().StartLiveCaptionAsync(session, "listen", false, null);
        var root = Path.Combine(Path.GetTempPath(), "minetec-log-" + Guid.NewGuid().ToString("N"));
        var log = new CaptionFileLogger(root);
        Assert.True(log.StartSession());
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var (stt, _, _, ended) = await LiveRunTests.ListenAsync(start["api_key"]!.ToString(), cts.Token);
        // As LiveSpeechPipeline joins them: each final text and its translation go to the run's log.
        stt.FinalWithSpeaker += (original, translated, _) => { log.WriteSpeechToText(original); log.WriteTranslation(translated); };
        foreach (var frame in new[] { LiveRunTests.Tone(500, 200), LiveRunTests.Tone(0, 200) })
            await stt.SendAudio(frame, cts.Token);
        await ended.Task.WaitAsync(cts.Token);
        cts.Cancel();
        await stt.Stop();

        Assert.True(await log.CompleteAsync());
        // The folder is named after the local date under the root.
        Assert.Equal(Path.Combine(root, DateTime.Now.ToString("yyyy-MM-dd")), Path.GetDirectoryName(log.FilePath));
        var lines = File.ReadAllLines(log.FilePath!);
        // Two spaces appear because the recognized text itself starts with one.
        Assert.EndsWith("[speech-to-text]  500Hz", lines[0]);
        Assert.EndsWith("[translation]  [vi] 500Hz", lines[1]);
    }

    [Fact]
    public void ConversationLog_UnwritableFolder_FailsToStart()
    {
        // GetTempFileName creates a file, so a folder under it can't be created; StartSession
        // returns false rather than throwing.
        var file = Path.GetTempFileName();
        Assert.False(new CaptionFileLogger(Path.Combine(file, "logs")).StartSession());
    }

    [Fact]
    public async Task Diagnostics_UploadedWithSession_AndKeptWithout()
    {
        var session = await Stub.SignInAsync("diag@example.com");
        var spool = Path.Combine(Path.GetTempPath(), "minetec-diag-" + Guid.NewGuid().ToString("N") + ".jsonl");
        string? token = null;
        using var logger = new DiagnosticLogger(Stub.Url("livecaption/diagnostic-log.php"), () => token, spool);
        logger.Warning("START_FAILED", 7, new { feature = "Listen" });

        // With no token, the flush keeps the one entry in the spool.
        await logger.FlushAsync();
        Assert.Single(File.ReadAllLines(spool));
        token = session.SessionToken;
        // Once a token is available, the same flush uploads and empties the spool; the server then
        // holds the event name and session id.
        await logger.FlushAsync();

        Assert.Empty(File.ReadAllLines(spool));
        Assert.Contains(Stub.Store.Diagnostics, e => e.Contains("\"event_name\":\"START_FAILED\"") && e.Contains("\"session_id\":7"));
    }
}

/*
 * Tests a live captioning run from start to end against the local server that Stub hosts: sign in
 * with granted minutes, start a run, connect recognition with the key from the start answer,
 * stream generated audio, then settle minutes on stop. Tone builds the PCM frames. ListenAsync
 * turns recognition events into one ordered list of strings, which each test compares in full, and
 * gives a task that completes after a set number of endpoints. Other tests cover refused starts,
 * voice checks, heartbeats, recognition errors, and the helpers for final tokens, start-answer
 * mapping, utterance flushing and the bounded queue.
 */
using System.Net.WebSockets;
using MineTec.com.Services;
using MineTec.Localization;
using MineTec.Services;
using MineTec.ViewModels;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MineTec.Tests;

public class LiveRunTests
{
    /// <summary>
    /// The format Tone writes (16 kHz, 16-bit, mono), passed to Connect so that recognition reads
    /// the frames in the same layout.
    /// </summary>
    private static readonly WaveFormat Pcm16 = new(16000, 16, 1);

    /// <summary>ms of a tone (0 Hz: silence) as 16-bit mono PCM at 16 kHz.</summary>
    internal static byte[] Tone(int hertz, int ms)
    {
        // 16 samples per millisecond at 16 kHz, 2 bytes each: 200 ms gives 6400 bytes, which is
        // 3200 samples.
        var pcm = new byte[16 * ms * 2];
        // Sample i sits at time i/16000 s, with an amplitude of 10000 out of the 16-bit maximum of
        // 32767; 0 Hz gives all zeros, which the server treats as the silence that ends an
        // utterance.
        for (int i = 0; i < pcm.Length / 2; i++)
            BitConverter.TryWriteBytes(pcm.AsSpan(i * 2), (short)(hertz == 0 ? 0 : 10000 * Math.Sin(2 * Math.PI * hertz * i / 16000)));
        return pcm;
    }

    /// <summary>Connects recognition with the key and options a start answer gives, as the pipeline does,
    /// and records its events in order.</summary>
    internal static async Task<(SonioxSttService Stt, List<string> Events, Task Receive, TaskCompletionSource Ended)> ListenAsync(
        string key, CancellationToken token, SpeechOptions? options = null, int ends = 1)
    {
        var stt = new SonioxSttService();
        var events = new List<string>();
        // Completes once the wanted number of endpoints has arrived, so a test can wait for the
        // run to settle before it cancels.
        var ended = new TaskCompletionSource();
        stt.PartialTranscript += (text, speaker) => events.Add($"caption {speaker}:{text}");
        stt.TranslationReceived += text => events.Add("translation " + text);
        stt.FinalWithSpeaker += (original, translated, speaker) => events.Add($"final {speaker}:{original}|{translated}");
        // TrySetResult ignores any later calls, so an endpoint after the ends-th does not throw.
        stt.EndpointDetected += () => { events.Add("end"); if (events.Count(e => e == "end") == ends) ended.TrySetResult(); };
        // Handlers are attached before Connect so that no early event is lost; without options,
        // SpeakerLabels is on, so captions carry the speaker.
        await stt.Connect(key, "en", "vi", Pcm16, token, translate: true, diarize: true,
            model: SpeechModels.Default.Recognition, options: options ?? new SpeechOptions { SpeakerLabels = true });
        // ReceiveLoop is started but not awaited; the caller gets the task back so it can await a
        // failure, as the error test does.
        return (stt, events, stt.ReceiveLoop(token), ended);
    }

    /// <summary>
    /// A full listen run: the start answer gives a session id, the default models and no synthesis
    /// key, and stopping afterwards settles the minutes.
    /// </summary>
    [Fact]
    public async Task ListenRun_StreamsAudioToCaptionsAndSettlesMinutes()
    {
        var session = await Stub.SignInAsync("run@example.com", minutes: 30);
        var auth = new AuthService();
        var start = await auth.StartLiveCaptionAsync(session, "listen", false, null);
        // Reads the provider key and the models out of the start answer the way the pipeline does.
        var mapping = new ExistingTemporaryKeyMapping();
        int sessionId = start["session_id"]!.Value<int>();
        Assert.True(sessionId > 0);
        Assert.Equal(30m, start["remaining_minutes"]!.Value<decimal>());
        Assert.Equal(SpeechModels.Default, mapping.Models(start));
        Assert.Null(mapping.TemporarySynthesisKey(start));

        // Twenty seconds bound every wait below, so a server that never answers fails the test
        // instead of hanging it.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var (stt, events, _, ended) = await ListenAsync(mapping.TemporaryProviderKey(start), cts.Token);
        // Two tone frames are each recognized as " 440Hz"; the silence frame then brings the
        // single endpoint.
        foreach (var frame in new[] { Tone(440, 200), Tone(440, 200), Tone(0, 200) })
            await stt.SendAudio(frame, cts.Token);
        await ended.Task.WaitAsync(cts.Token);
        // Cancel stops ReceiveLoop first, then Stop closes the connection.
        cts.Cancel();
        await stt.Stop();

        // Each tone frame gives a final that pairs " 440Hz" with " [vi] 440Hz". The caption grows
        // to two copies and the translation line gathers both translated copies; the speaker is
        // "1" because labels are on.
        Assert.Equal(new[]
        {
            "caption 1: 440Hz",
            "final 1: 440Hz| [vi] 440Hz", "caption 1: 440Hz 440Hz", "translation  [vi] 440Hz",
            "final 1: 440Hz| [vi] 440Hz", "caption 1: 440Hz 440Hz", "translation  [vi] 440Hz [vi] 440Hz", "end",
        }, events);

        var stop = await auth.StopLiveCaptionAsync(session, sessionId);
        Assert.True(stop["success"]!.Value<bool>());
        // The run lasts well under thirty seconds, so at most 0.5 of the 30 granted minutes may be
        // used.
        Assert.InRange(stop["remaining_minutes"]!.Value<decimal>(), 29.5m, 30m);
    }

    /// <summary>
    /// The server answers HTTP 402 when the account has no minutes. AuthService surfaces this as a
    /// plain Exception, and no live session is stored for the account.
    /// </summary>
    [Fact]
    public async Task Start_WithoutMinutes_IsRefused()
    {
        var session = await Stub.SignInAsync("unpaid@example.com");
        var error = await Assert.ThrowsAsync<Exception>(() => new AuthService().StartLiveCaptionAsync(session, "speak", true, "Emma"));
        Assert.Contains("HTTP 402", error.Message);
        Assert.DoesNotContain(Stub.Store.LiveSessions.Values, l => l.Account.Email == "unpaid@example.com");
    }

    /// <summary>
    /// The voice sent with a speak start is checked. A stock voice is echoed back with a synthesis
    /// key; "my-voice" earns a voice error from the server; a malformed id is dropped before
    /// sending, so the answer has neither field.
    /// </summary>
    [Fact]
    public async Task SpeakStart_SendsOnlyValidVoices_AndGivesVoiceKey()
    {
        var session = await Stub.SignInAsync("voice@example.com", minutes: 5);
        var auth = new AuthService();
        var mapping = new ExistingTemporaryKeyMapping();

        var stock = await auth.StartLiveCaptionAsync(session, "speak", true, "Emma");
        Assert.Equal("Emma", stock["tts_voice"]!.Value<string>());
        Assert.NotNull(mapping.TemporarySynthesisKey(stock));
        var own = await auth.StartLiveCaptionAsync(session, "speak", true, "my-voice");
        Assert.Null(own["tts_voice"]);
        Assert.NotNull(own["tts_voice_error"]);
        var malformed = await auth.StartLiveCaptionAsync(session, "speak", true, "../Emma");
        Assert.Null(malformed["tts_voice"] ?? malformed["tts_voice_error"]);   // never sent
    }

    [Fact]
    public async Task Heartbeat_ReportsSettledMinutes_AndRefusesUsedUpRun()
    {
        // Under this culture, "0.3" read with the local culture would not give 0.3, so the asserts
        // below check that minute values are parsed culture-invariantly.
        System.Globalization.CultureInfo.CurrentCulture = new("de-DE");   // a decimal comma on this machine
        var auth = new AuthService();
        var session = await Stub.SignInAsync("beat@example.com", minutes: 10);
        var start = await auth.StartLiveCaptionAsync(session, "listen", false, null);
        // 0.3 minutes is 18 seconds, too little for the run to keep going; its heartbeat must
        // still report the balance and then log the refusal.
        var shortSession = await Stub.SignInAsync("short-beat@example.com", minutes: 0.3m);
        var shortStart = await auth.StartLiveCaptionAsync(shortSession, "listen", false, null);
        var spool = Path.Combine(Path.GetTempPath(), "minetec-beat-" + Guid.NewGuid().ToString("N") + ".jsonl");
        using var diagnostics = new DiagnosticLogger(Stub.Url("livecaption/diagnostic-log.php"), () => null, spool);   // kept, not sent
        using var heartbeat = new HeartbeatService(Stub.Url("livecaption/heartbeat.php"), session, start["session_id"]!.Value<int>());
        using var shortHeartbeat = new HeartbeatService(Stub.Url("livecaption/heartbeat.php"), shortSession,
            shortStart["session_id"]!.Value<int>(), diagnostics);
        var reported = new TaskCompletionSource<decimal>();
        heartbeat.RemainingMinutesUpdated += minutes => reported.TrySetResult(minutes);
        var shortReported = new TaskCompletionSource<decimal>();
        shortHeartbeat.RemainingMinutesUpdated += minutes => shortReported.TrySetResult(minutes);
        heartbeat.Start();
        shortHeartbeat.Start();

        // Waits up to forty seconds for the first report; the full account still shows its 10
        // minutes.
        Assert.Equal(10m, await reported.Task.WaitAsync(TimeSpan.FromSeconds(40)));
        Assert.Equal(0.3m, await shortReported.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        await heartbeat.StopAsync();
        await shortHeartbeat.StopAsync();
        // Each spool line is one JSON entry; the short run's refusal appears with its event name
        // and the reason.
        Assert.Contains(File.ReadAllLines(spool), e => e.Contains("\"HEARTBEAT_FAILED\"") && e.Contains("insufficient_minutes"));
        var stop = await auth.StopLiveCaptionAsync(session, start["session_id"]!.Value<int>());
        // The range allows 0.5 to 0.6 of the ten minutes, or 30 to 36 seconds of settled run time.
        Assert.InRange(stop["remaining_minutes"]!.Value<decimal>(), 9.4m, 9.5m);
    }

    [Fact]
    public async Task Recognition_ErrorAnswerAndBadFormat_EndTheRunWithTheirMessages()
    {
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        // The server rejects this key, so the receive task faults instead of producing events.
        var (stt, _, receive, _) = await ListenAsync("not-a-key", cts.Token);
        var error = await Assert.ThrowsAsync<SpeechPipelineException>(() => receive);
        // The rejection reaches the caller as the localized message, not the server's raw text.
        Assert.Equal(Loc.T("Err_SttRejected"), error.Message);
        await stt.Stop();

        // 24-bit stereo PCM has no matching encoding and is refused; IEEE float capture maps to
        // "pcm_f32le".
        var format = Assert.Throws<SpeechPipelineException>(() => SonioxSttService.GetAudioEncoding(new WaveFormat(48000, 24, 2)));
        Assert.Equal(Loc.T("Err_CaptureFormat"), format.Message);
        Assert.Equal("pcm_f32le", SonioxSttService.GetAudioEncoding(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2)));
    }

    /// <summary>
    /// Without SpeakerLabels, captions show an empty speaker while finals still carry "1". After
    /// each endpoint the caption and translation start over, so " 600Hz" does not follow " 300Hz"
    /// on the same line.
    /// </summary>
    [Fact]
    public async Task Recognition_WithoutSpeakerLabels_KeepsSpeakerForTranscriptOnly_AndStartsNewLineAfterEnd()
    {
        var session = await Stub.SignInAsync("labels@example.com", minutes: 5);
        var start = await new AuthService().StartLiveCaptionAsync(session, "listen", false, null);
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        // The key is read straight from the start answer; ends: 2 waits for both silences.
        var (stt, events, _, ended) = await ListenAsync(start["api_key"]!.Value<string>()!, cts.Token,
            new SpeechOptions { Context = SpeechContext.Parse("Acme") }, ends: 2);
        foreach (var frame in new[] { Tone(300, 200), Tone(0, 200), Tone(600, 200), Tone(0, 200) })
            await stt.SendAudio(frame, cts.Token);
        await ended.Task.WaitAsync(cts.Token);
        cts.Cancel();
        await stt.Stop();
        // Each group runs caption, final, caption, translation, end; the second group repeats the
        // pattern with nothing carried over.
        Assert.Equal(new[]
        {
            "caption : 300Hz", "final 1: 300Hz| [vi] 300Hz", "caption : 300Hz", "translation  [vi] 300Hz", "end",
            "caption : 600Hz", "final 1: 600Hz| [vi] 600Hz", "caption : 600Hz", "translation  [vi] 600Hz", "end",
        }, events);
    }

    /// <summary>
    /// Extract keeps only final tokens, puts tokens marked as translation on the translated side,
    /// and drops the "&lt;end&gt;" marker; the non-final " there" is left out. An answer with an
    /// error_code gives empty strings even when it has final tokens.
    /// </summary>
    [Fact]
    public void FinalResults_SplitOriginalFromTranslation_AndSkipMarkers()
    {
        var answer = JObject.Parse("""
            {"tokens":[{"text":"Hi","is_final":true},{"text":" there","is_final":false},
             {"text":"Chào","is_final":true,"translation_status":"translation"},{"text":"<end>","is_final":true}]}
            """);
        Assert.Equal(("Hi", "Chào"), FinalCaptionResults.Extract(answer));
        Assert.Equal(("", ""), FinalCaptionResults.Extract(JObject.Parse("""{"error_code":400,"tokens":[{"text":"x","is_final":true}]}""")));
    }

    [Fact]
    public void StartMapping_RefusesAnswerWithoutKey_AndForeignModels()
    {
        var mapping = new ExistingTemporaryKeyMapping();
        // A key that is only blank is refused like a missing one.
        Assert.Throws<SpeechPipelineException>(() => mapping.TemporaryProviderKey(JObject.Parse("""{"success":true,"api_key":" "}""")));
        // The recognition model is taken from the answer, but a synthesis field naming a
        // recognition model is replaced with "tts-rt-v2".
        Assert.Equal(new SpeechModels("stt-rt-v7", "tts-rt-v2"),
            mapping.Models(JObject.Parse("""{"stt_model":"stt-rt-v7","tts_model":"stt-rt-v6"}""")));
    }

    /// <summary>
    /// Text without an end is held: "Hello" is not yet due after 1000 ms. An endpoint makes it due
    /// by 500 ms, and a sentence-ending period by 150 ms. Leading spaces are trimmed, and once the
    /// text has been taken nothing further is due.
    /// </summary>
    [Fact]
    public void Utterances_FlushSoonerAtSentenceEndOrEndpoint()
    {
        var t0 = new DateTime(2026, 1, 1);
        var utterances = new UtteranceAssembler();
        utterances.Add("Hello", t0);
        Assert.Null(utterances.TakeDue(t0.AddMilliseconds(1000)));
        utterances.Endpoint(t0);
        Assert.Equal("Hello", utterances.TakeDue(t0.AddMilliseconds(500)));
        utterances.Add(" Bye.", t0);
        Assert.Equal("Bye.", utterances.TakeDue(t0.AddMilliseconds(150)));
        Assert.Null(utterances.TakeDue(t0.AddHours(1)));
    }

    [Fact]
    public void SpeechQueue_Full_FailsInsteadOfDelaying()
    {
        // With a capacity of 1, the second Enqueue throws the localized queue-full error instead
        // of waiting for room.
        var queue = new BoundedSpeechQueue<string>(1);
        queue.Enqueue("a");
        Assert.Equal(Loc.T("Err_QueueFull"), Assert.Throws<SpeechPipelineException>(() => queue.Enqueue("b")).Message);
    }
}

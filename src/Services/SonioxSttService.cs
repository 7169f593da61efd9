/*
 * Streams one capture to the real-time recognition and translation socket and turns its answers
 * into caption events. Connect sends the JSON config first; SendAudio then sends binary frames and
 * Stop ends the audio with an empty frame. Each answer carries the newly final tokens once and the
 * non-final tail again; the caption line is the current utterance's final text plus that tail, and
 * an <end> token closes the utterance.
 */
using System.Net.WebSockets;
using System.Text;
using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MineTec.Localization;

namespace MineTec.Services;

/// <summary>
/// Holds one socket per Connect in _ws, which Send, ReceiveLoop and Stop all read. Stop clears it,
/// so any send after Stop fails with IOException and a later Connect replaces it. ReceiveLoop needs
/// a prior Connect and throws without one. Connect itself calls Stop when the handshake or the
/// config send fails. All outgoing frames pass through Send under one lock. Handle alone updates
/// the utterance builders and _speaker, and raises the events in a fixed order: final results,
/// caption line, translation line, then endpoint.
/// </summary>
public sealed class SonioxSttService
{
    /// <summary>The recognition socket; tests point it at a stand-in.</summary>
    internal static Uri Endpoint { get; set; } = new("wss://stt-rt.soniox.com/transcribe-websocket");

    /// <summary>
    /// Lets one send run at a time, since a ClientWebSocket allows only one outstanding SendAsync;
    /// the config frame and audio frames from any caller queue here.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private ClientWebSocket? _ws;
    private DiagnosticLogger? _diagnostics;
    private int _sessionId;
    /// <summary>
    /// _speakerLabels decides whether PartialTranscript carries the speaker, and _diarize whether
    /// FinalWithSpeaker does; both are set anew by each Connect.
    /// </summary>
    private bool _speakerLabels, _diarize;
    // Final text of the utterance now shown; cleared at each <end>.
    private readonly StringBuilder _original = new(), _translation = new();
    /// <summary>
    /// The last speaker seen on an untranslated token; it is not cleared at &lt;end&gt;, so it
    /// carries over into the next utterance until a token names another.
    /// </summary>
    private string? _speaker;

    public event Action<string, string?>? PartialTranscript;          // caption line, speaker when labels are on
    public event Action<string>? TranslationReceived;                // translation line
    public event Action<string, string>? FinalResults;              // newly final original, translation
    public event Action<string, string, string?>? FinalWithSpeaker;  // …with the speaker when diarized
    public event Action? EndpointDetected;

    public void SetDiagnostics(DiagnosticLogger? diagnostics) => _diagnostics = diagnostics;

    public void SetSessionId(int sessionId) => _sessionId = sessionId;

    /// <summary>The wire name of a capture format: 16-bit PCM or 32-bit float, else Err_CaptureFormat.</summary>
    public static string GetAudioEncoding(WaveFormat format)
    {
        // An extensible format is reduced to its standard encoding first, so a 32-bit float
        // capture in extensible form still maps to pcm_f32le.
        var standard = format is WaveFormatExtensible extensible ? extensible.ToStandardWaveFormat() : format;
        return (standard.Encoding, standard.BitsPerSample) switch
        {
            (WaveFormatEncoding.Pcm, 16) => "pcm_s16le",
            (WaveFormatEncoding.IeeeFloat, 32) => "pcm_f32le",
            _ => throw new SpeechPipelineException(Loc.T("Err_CaptureFormat")),
        };
    }

    public async Task Connect(string key, string source, string target, WaveFormat format,
        CancellationToken token, bool translate, bool diarize, string model, SpeechOptions options)
    {
        _speakerLabels = options.SpeakerLabels;
        _diarize = diarize;
        var config = new JObject
        {
            ["model"] = model,
            ["audio_format"] = GetAudioEncoding(format),
            ["sample_rate"] = format.SampleRate,
            ["num_channels"] = format.Channels,
            ["language_hints"] = new JArray(source),
            ["enable_endpoint_detection"] = true,
            ["enable_speaker_diarization"] = diarize,
        };
        // Without translate the target language is not sent at all.
        if (translate)
            config["translation"] = new JObject { ["type"] = "one_way", ["target_language"] = target };
        if (options.Context.ToSoniox() is { } context)
            config["context"] = context;

        // The socket is stored before connecting so that Stop, called from the catch below, can
        // find and dispose it.
        var socket = new ClientWebSocket();
        _ws = socket;
        try
        {
            socket.Options.SetRequestHeader("Authorization", "Bearer " + key);
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            // The 20-second limit covers only the handshake; the caller's token can still cancel
            // it sooner.
            deadline.CancelAfter(TimeSpan.FromSeconds(20));
            await socket.ConnectAsync(Endpoint, deadline.Token);
            // The config must be the first message, ahead of any audio. It goes through Send, so
            // it takes the lock and needs the socket to be Open.
            await Send(Encoding.UTF8.GetBytes(config.ToString(Formatting.None)), WebSocketMessageType.Text, token);
        }
        catch
        {
            // Stop clears _ws and disposes the socket before the original exception is rethrown.
            await Stop();
            throw;
        }
    }

    public Task SendAudio(byte[] bytes, CancellationToken token) =>
        Send(bytes, WebSocketMessageType.Binary, token);

    private async Task Send(byte[] bytes, WebSocketMessageType type, CancellationToken token)
    {
        // If the token cancels while waiting, the lock was never taken, so the finally below is
        // not reached and nothing is released.
        await _sendLock.WaitAsync(token);
        try
        {
            var ws = _ws;
            // A null socket here means Stop has already run.
            if (ws is null || ws.State != WebSocketState.Open)
                throw new IOException("STT disconnected.");
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            // Each frame has 15 seconds to go out, measured separately from the caller's token.
            deadline.CancelAfter(TimeSpan.FromSeconds(15));
            await ws.SendAsync(new ArraySegment<byte>(bytes), type, endOfMessage: true, deadline.Token);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>Reads answers until cancelled or until the service reports it finished.</summary>
    public async Task ReceiveLoop(CancellationToken token)
    {
        var ws = _ws ?? throw new InvalidOperationException();
        while (!token.IsCancellationRequested)
        {
            var (type, payload) = await SpeechSocketMessage.ReadAsync(ws, token);
            if (type != WebSocketMessageType.Text)
                throw new SpeechPipelineException(Loc.T("Err_SttContract"));
            var json = JObject.Parse(Encoding.UTF8.GetString(payload));
            // An answer counts as an error when it has a non-null error_code or a non-blank
            // error_message; only the code is logged.
            if (json["error_code"] is { Type: not JTokenType.Null } ||
                !string.IsNullOrWhiteSpace(json["error_message"]?.ToString()))
            {
                _diagnostics?.Warning("STT_REJECTED", _sessionId <= 0 ? null : _sessionId,
                    new { error_code = json["error_code"]?.ToString() });
                throw new SpeechPipelineException(Loc.T("Err_SttRejected"));
            }
            // An answer that arrives after cancellation is dropped without raising any event.
            if (token.IsCancellationRequested) return;
            Handle(json);
            if (json["finished"]?.Type == JTokenType.Boolean && json["finished"]!.Value<bool>())
                return;
        }
    }

    private void Handle(JObject json)
    {
        // An answer without a tokens array raises no events, not even a caption line.
        if (json["tokens"] is not JArray tokens) return;
        var tailOriginal = new StringBuilder();
        var tailTranslation = new StringBuilder();
        bool endpoint = false;
        foreach (var item in tokens.OfType<JObject>())
        {
            if (item["text"]?.Type != JTokenType.String) continue;
            var text = item["text"]!.Value<string>()!;
            bool final = item["is_final"]?.Type == JTokenType.Boolean && item["is_final"]!.Value<bool>();
            // The <end> marker is never shown and closes the utterance only when final.
            if (text == "<end>") { endpoint |= final; continue; }
            if (text == "<fin>") continue;
            // A token is a translation only with status "translation"; everything else, such as
            // "original", counts as original text and may set the speaker.
            bool translated = item["translation_status"]?.ToString() == "translation";
            if (!translated && item["speaker"] is { Type: not JTokenType.Null } speaker)
                _speaker = speaker.ToString();
            (translated ? final ? _translation : tailTranslation : final ? _original : tailOriginal).Append(text);
        }

        // The newly final pair comes from FinalCaptionResults.Extract on the same answer, not from
        // the builders filled above.
        var (original, translation) = FinalCaptionResults.Extract(json);
        if (original.Length > 0 || translation.Length > 0)
        {
            FinalResults?.Invoke(original, translation);
            FinalWithSpeaker?.Invoke(original, translation, _diarize ? _speaker : null);
        }
        // The caption line is raised on every answer that has tokens, even when it is empty. For
        // example, with final "Hello " and tail "wor" it reads "Hello wor".
        PartialTranscript?.Invoke(_original.ToString() + tailOriginal, _speakerLabels ? _speaker : null);
        if (_translation.Length + tailTranslation.Length > 0)
            TranslationReceived?.Invoke(_translation.ToString() + tailTranslation);
        // The builders are cleared only after the events, so the utterance's last caption still
        // shows its final text, and the next answer starts empty.
        if (!endpoint) return;
        _original.Clear();
        _translation.Clear();
        EndpointDetected?.Invoke();
    }

    /// <summary>Ends the audio with an empty frame, then closes the socket.</summary>
    public async Task Stop()
    {
        // Taking and clearing _ws first means a second Stop returns at once and any concurrent
        // Send throws.
        var ws = _ws;
        _ws = null;
        if (ws is null) return;
        try
        {
            if (ws.State == WebSocketState.Open)
            {
                using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                // An empty binary frame tells the service the audio has ended.
                await ws.SendAsync(ArraySegment<byte>.Empty, WebSocketMessageType.Binary, true, deadline.Token);
            }
        }
        catch { }
        finally
        {
            // Stop does not wait for the finished answer; the socket is aborted right after the
            // end frame.
            try { ws.Abort(); } catch { }
            ws.Dispose();
        }
    }
}

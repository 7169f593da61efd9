/*
 * Drives one WebSocket session to the synthesis endpoint through an ISpeechSynthesisProtocol.
 * Connect opens and authenticates the socket, and ReceiveLoop must then run alongside to read
 * frames and raise AudioReceived, while SpeakAsync starts each utterance on a new stream id and
 * waits until ReceiveLoop sees that stream terminate. KeepAliveLoop can run in parallel and sends
 * only after 20 seconds without any send. All sends share one semaphore, and Stop tears the socket
 * down and cancels the pending utterance.
 */
using System.Globalization;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using NAudio.Wave;
using MineTec.Localization;

namespace MineTec.Services;

/// <summary>Runs one live Realtime TTS stream: authenticate, send one text message, then
/// receive pipelined pcm_s16le chunks until the model reports terminated.</summary>
public sealed class SonioxTtsService
{
    /// <summary>
    /// Upper bound on how long SpeakAsync waits for termination after its text is sent; on expiry
    /// it throws a timeout error.
    /// </summary>
    private static readonly TimeSpan StreamTimeout = TimeSpan.FromSeconds(45);

    private readonly ISpeechSynthesisProtocol _protocol;
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private ClientWebSocket? _ws;
    /// <summary>
    /// Incremented atomically to produce ids u1, u2 and so on; only the latest id is active.
    /// </summary>
    private int _streamCounter;
    /// <summary>
    /// Replaced by each SpeakAsync call; ReceiveLoop and Stop act only on the signal stored here.
    /// </summary>
    private TaskCompletionSource? _active;
    private string? _activeStreamId;   // stream this run's done-signal belongs to
    private string _language = "";
    private string _voice = "";
    private string _model = SonioxSynthesisProtocol.Model;
    /// <summary>
    /// Updated after every successful send, keep-alives included; KeepAliveLoop reads it to measure
    /// idle time.
    /// </summary>
    private DateTime _lastSendUtc = DateTime.UtcNow;

    public event Action<byte[]>? AudioReceived;

    public WaveFormat OutputFormat => _protocol.OutputFormat;
    public SonioxTtsService(ISpeechSynthesisProtocol protocol) => _protocol = protocol;

    /// <summary>
    /// Stores language, voice and model for later SpeakAsync calls. The connect attempt is limited
    /// to 20 seconds on top of the caller's token, and on any failure Stop disposes the socket and
    /// clears _ws before the exception is rethrown.
    /// </summary>
    public async Task Connect(string key, string language, string voice, CancellationToken token,
        string model = SonioxSynthesisProtocol.Model)
    {
        _language = language;
        _voice = voice;
        _model = model;
        var socket = new ClientWebSocket();
        _ws = socket;
        try
        {
            _protocol.Authenticate(socket, key);
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            deadline.CancelAfter(TimeSpan.FromSeconds(20));
            await socket.ConnectAsync(_protocol.Endpoint, deadline.Token);
        }
        catch
        {
            Stop();
            throw;
        }
    }

    /// <summary>One utterance on a fresh stream_id. Throws if the stream fails or does not
    /// finish in time.</summary>
    public async Task SpeakAsync(string text, CancellationToken token)
    {
        // The id and done-signal are published before anything is sent, so a terminated frame that
        // arrives quickly is already matched to this utterance.
        string streamId = "u" + Interlocked.Increment(ref _streamCounter)
            .ToString(CultureInfo.InvariantCulture);
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Volatile.Write(ref _activeStreamId, streamId);
        Volatile.Write(ref _active, done);

        // The configuration goes before the text on the same stream id, and the text is sent with
        // end set, so each stream carries one text message.
        await Send(_protocol.StreamConfiguration(streamId, _language, _voice, _model), token);
        await Send(_protocol.TextMessage(streamId, text, true), token);

        // The 45-second deadline starts only after both sends finish; cancellation of the caller's
        // own token propagates unchanged, and only the deadline becomes the timeout error.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        deadline.CancelAfter(StreamTimeout);
        try { await done.Task.WaitAsync(deadline.Token); }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            throw new SpeechPipelineException(Loc.T("Err_TtsTimeout"));
        }
    }

    // Keeps the session alive between utterances so a quiet stretch cannot trip the
    // provider's inactivity cutoff mid-conversation.
    public async Task KeepAliveLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), token);
            // With a 5-second poll and a 20-second idle threshold, a keep-alive goes out 20 to 25
            // seconds after the last send; cancellation ends the loop by throwing from Task.Delay.
            if (DateTime.UtcNow - _lastSendUtc >= TimeSpan.FromSeconds(20))
                await Send(_protocol.KeepAlive(), token);
        }
    }

    private async Task Send(string text, CancellationToken token)
    {
        // ClientWebSocket allows one outstanding send at a time, so utterance frames and
        // keep-alives queue here instead of overlapping.
        await _sendLock.WaitAsync(token);
        try
        {
            var ws = _ws ?? throw new IOException("TTS disconnected.");
            // A socket cleared by Stop and a socket that is no longer open both fail as
            // IOException; each send is then limited to 15 seconds.
            if (ws.State != WebSocketState.Open)
                throw new IOException("TTS disconnected.");
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            deadline.CancelAfter(TimeSpan.FromSeconds(15));
            await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)),
                WebSocketMessageType.Text, endOfMessage: true, deadline.Token);
            _lastSendUtc = DateTime.UtcNow;
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>
    /// Captures the socket once at start, so it must be called after Connect; any read or mapping
    /// error, including a provider close, ends the loop by throwing.
    /// </summary>
    public async Task ReceiveLoop(CancellationToken token)
    {
        var ws = _ws ?? throw new InvalidOperationException();
        while (!token.IsCancellationRequested)
        {
            var (type, payload) = await SpeechSocketMessage.ReadAsync(ws, token);

            var message = _protocol.MapResponse(type, payload);
            // A message decoded after cancellation is dropped without raising events.
            if (token.IsCancellationRequested) return;

            // Frames without a stream id count as the current stream's; frames tagged with an
            // older id are ignored, so late audio from a finished utterance is not raised.
            bool owned = message.StreamId is null || message.StreamId == Volatile.Read(ref _activeStreamId);
            if (owned && message.Audio is { Length: > 0 })
                AudioReceived?.Invoke(message.Audio);

            if (owned && message.Terminated)
                Volatile.Read(ref _active)?.TrySetResult();
        }
    }

    /// <summary>
    /// Clears _ws first so later sends fail fast, and swallows abort and dispose errors so it can
    /// run more than once, including from Connect's failure path.
    /// </summary>
    public void Stop()
    {
        var ws = _ws;
        _ws = null;
        // A stream still waiting on its done-signal would otherwise hang for its full
        // 45-second timeout when the session is torn down.
        Volatile.Read(ref _active)?.TrySetCanceled();
        try { ws?.Abort(); } catch { }
        finally
        {
            try { ws?.Dispose(); } catch { }
        }
    }
}

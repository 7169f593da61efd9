/*
 * Drives one websocket session for speech synthesis. Connect opens and authenticates the socket,
 * and ReceiveLoop and KeepAliveLoop then run alongside it. Each SpeakAsync call sends a new stream
 * and waits until ReceiveLoop sees that stream terminate, while audio chunks for the current
 * stream are raised through AudioReceived. SpeakAsync and ReceiveLoop share the current stream id
 * and its completion source through volatile reads and writes. Every send goes through one lock,
 * and Stop tears the socket down and cancels any pending wait.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using MineTec.Localization;

namespace MineTec.Services
{
    public sealed class SonioxTtsService
    {
        static readonly TimeSpan StreamTimeout = TimeSpan.FromSeconds(45);
        readonly ISpeechSynthesisProtocol _protocol;
        ClientWebSocket? _ws;
        readonly SemaphoreSlim _sendLock = new(1, 1);
        /// <summary>
        /// These connection settings are saved by Connect and reused in each stream configuration
        /// that SpeakAsync sends.
        /// </summary>
        string _language = "", _voice = "", _model = SonioxSynthesisProtocol.Model;
        int _streamCounter;
        TaskCompletionSource? _active;
        string? _activeStreamId;
        /// <summary>
        /// This is the time of the last successful send; KeepAliveLoop uses it to skip pings while
        /// other traffic is flowing.
        /// </summary>
        DateTime _lastSendUtc = DateTime.UtcNow;
        public event System.Action<byte[]>? AudioReceived;
        public WaveFormat OutputFormat => _protocol.OutputFormat;
        public SonioxTtsService(ISpeechSynthesisProtocol protocol) => _protocol = protocol;

        public async Task Connect(string key, string language, string voice, CancellationToken token,
            string model = SonioxSynthesisProtocol.Model)
        {
            _language = language; _voice = voice; _model = model;
            var socket = new ClientWebSocket();
            _ws = socket;
            // Any failure, including hitting the 20-second connect deadline, runs Stop before
            // rethrowing, so _ws ends up null.
            try
            {
                _protocol.Authenticate(socket, key);
                using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
                deadline.CancelAfter(TimeSpan.FromSeconds(20));
                await socket.ConnectAsync(_protocol.Endpoint, deadline.Token);
            }
            catch { Stop(); throw; }
        }

        public async Task SpeakAsync(string text, CancellationToken token)
        {
            // Ids run u1, u2 and so on; the interlocked increment keeps them unique even if calls
            // overlap.
            var streamId = "u" + Interlocked.Increment(ref _streamCounter).ToString(CultureInfo.InvariantCulture);
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The id and completion are published before anything is sent, so ReceiveLoop can
            // match this stream's first reply, and replies carrying any earlier id are ignored
            // from then on.
            Volatile.Write(ref _activeStreamId, streamId); Volatile.Write(ref _active, done);
            await Send(_protocol.StreamConfiguration(streamId, _language, _voice, _model), token);
            await Send(_protocol.TextMessage(streamId, text, true), token);
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            deadline.CancelAfter(StreamTimeout);
            // Any cancellation not caused by the caller's token is reported as a timeout error.
            // That covers both the 45-second deadline and Stop cancelling the completion.
            try { await done.Task.WaitAsync(deadline.Token); }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            { throw new SpeechPipelineException(Loc.T("Err_TtsTimeout")); }
        }

        public async Task KeepAliveLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(5), token);
                // A ping goes out only after 20 seconds without any send; with the 5-second poll,
                // it leaves between 20 and 25 seconds after the last send.
                if (DateTime.UtcNow - _lastSendUtc >= TimeSpan.FromSeconds(20))
                    await Send(_protocol.KeepAlive(), token);
            }
        }

        async Task Send(string text, CancellationToken token)
        {
            await _sendLock.WaitAsync(token);
            try
            {
                // A null socket (after Stop) and a socket that is not open both fail with
                // IOException before anything is written.
                var socket = _ws ?? throw new IOException("TTS disconnected.");
                if (socket.State != WebSocketState.Open) throw new IOException("TTS disconnected.");
                using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
                deadline.CancelAfter(TimeSpan.FromSeconds(15));
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)),
                    WebSocketMessageType.Text, true, deadline.Token);
                _lastSendUtc = DateTime.UtcNow;
            }
            finally { _sendLock.Release(); }
        }

        public async Task ReceiveLoop(CancellationToken token)
        {
            var ws = _ws ?? throw new InvalidOperationException();
            while (!token.IsCancellationRequested)
            {
                var (type, payload) = await SpeechSocketMessage.ReadAsync(ws, token);
                var message = _protocol.MapResponse(type, payload);
                if (token.IsCancellationRequested) break;
                // A message with no stream id counts as belonging to the active stream; only a
                // differing id marks it stale.
                var stale = message.StreamId != null && message.StreamId != Volatile.Read(ref _activeStreamId);
                if (!stale && message.Audio is { Length: > 0 }) AudioReceived?.Invoke(message.Audio);
                if (!stale && message.Terminated) Volatile.Read(ref _active)?.TrySetResult();
            }
        }
        public void Stop()
        {
            var socket = _ws; _ws = null;
            Volatile.Read(ref _active)?.TrySetCanceled();
            try { socket?.Abort(); } catch { } finally { try { socket?.Dispose(); } catch { } }
        }
    }

    internal static class SpeechSocketMessage
    {
        internal static async Task<(WebSocketMessageType Type, byte[] Payload)> ReadAsync(
            ClientWebSocket ws, CancellationToken token)
        {
            // Frames are read in 16 KiB pieces and joined until EndOfMessage. A close frame, a
            // type change mid-message, or more than 4 MiB in total (256 × 16 KiB) is a framing
            // error.
            var buffer = new byte[16 * 1024];
            using var stream = new MemoryStream();
            WebSocketMessageType? type = null;
            WebSocketReceiveResult result;
            do
            {
                result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                if (result.MessageType == WebSocketMessageType.Close)
                    throw new SpeechPipelineException(Loc.T("Err_ProviderClosed"));
                type ??= result.MessageType;
                // A text frame and a binary frame can never belong to one message.
                if (type != result.MessageType || stream.Length + result.Count > 256 * 16 * 1024)
                    throw new SpeechPipelineException(Loc.T("Err_ProviderFraming"));
                stream.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            return (type!.Value, stream.ToArray());
        }
    }
}

// Stand-ins for the speech recognition/translation socket and the speech synthesis socket. They
// recognize no words: each voiced audio frame becomes one token naming the frame's pitch (from its
// zero crossings), a silent frame ends the utterance, and synthesis answers with a tone whose
// length follows the text. Keys must be the temporary keys of a running live-caption session.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace LiveCaption.Stubs;

/// <summary>
/// RecognizeAsync checks the bearer key and reads one text config. It then answers each binary
/// frame in turn: first it makes the previous frame's word final (with a bracketed translation when
/// a target is set), then it adds a new non-final word or an &lt;end&gt;. An empty frame sends a
/// last tokens answer and finished. SynthesizeAsync learns each stream's sample rate from a format
/// message, then answers text with base64 chunks and a terminated message. Failures send error_code
/// and error_message, then close.
/// </summary>
public static class SpeechSockets
{
    public static async Task RecognizeAsync(HttpContext ctx, AccountStore store)
    {
        if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
        var key = StubServer.Bearer(ctx);
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        if (store.LiveByKey(key, voice: false) is null)
        {
            await Fail(ws, 401, "Invalid or expired key.");
            return;
        }
        if (await Read(ws) is not ({ } configBytes, WebSocketMessageType.Text)) return;
        var config = JsonNode.Parse(configBytes)!.AsObject();
        bool floats = config["audio_format"]?.GetValue<string>() == "pcm_f32le";
        int rate = config["sample_rate"]?.GetValue<int>() ?? 16000, channels = config["num_channels"]?.GetValue<int>() ?? 1;
        bool diarize = config["enable_speaker_diarization"]?.GetValue<bool>() == true;
        var language = config["language_hints"]?[0]?.GetValue<string>() ?? "";
        var target = config["translation"]?["target_language"]?.GetValue<string>();

        string? pending = null;     // the word sent as non-final, final in the next answer
        bool speaking = false;
        double audioMs = 0;
        while (await Read(ws) is ({ } audio, WebSocketMessageType.Binary))
        {
            var tokens = new JsonArray();
            if (pending is not null)
            {
                tokens.Add(Token(pending, true, "original", language, diarize));
                if (target is not null) tokens.Add(Token(" [" + target + "]" + pending, true, "translation", target, diarize));
                pending = null;
            }
            if (audio.Length == 0)
            {
                if (tokens.Count > 0) await Send(ws, new JsonObject { ["tokens"] = tokens });
                await Send(ws, new JsonObject { ["finished"] = true });
                break;
            }
            var (level, hertz) = Analyze(audio, floats, channels, rate);
            audioMs += audio.Length * 1000.0 / (rate * channels * (floats ? 4 : 2));
            if (level > 0.02)
            {
                pending = $" {Math.Round(hertz / 10) * 10:0}Hz";
                tokens.Add(Token(pending, false, "original", language, diarize));
                speaking = true;
            }
            else if (speaking)
            {
                tokens.Add(new JsonObject { ["text"] = "<end>", ["is_final"] = true });
                speaking = false;
            }
            await Send(ws, new JsonObject
            {
                ["tokens"] = tokens, ["final_audio_proc_ms"] = (int)audioMs, ["total_audio_proc_ms"] = (int)audioMs,
            });
        }
        await Close(ws);
    }

    public static async Task SynthesizeAsync(HttpContext ctx, AccountStore store)
    {
        if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
        var key = StubServer.Bearer(ctx);
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        if (store.LiveByKey(key, voice: true) is null)
        {
            await Fail(ws, 401, "Invalid or expired key.", "unauthorized");
            return;
        }
        var streams = new Dictionary<string, int>();   // stream id → sample rate
        while (await Read(ws) is ({ } bytes, WebSocketMessageType.Text))
        {
            var message = JsonNode.Parse(bytes)!.AsObject();
            var id = message["stream_id"]?.GetValue<string>();
            if (message["keep_alive"] is not null || id is null) continue;
            if (message["text"] is { } text)
            {
                if (!streams.TryGetValue(id, out var rate)) { await Fail(ws, 400, "Unknown stream.", "invalid_request"); return; }
                var pcm = Tone(text.GetValue<string>().Length * rate * 60 / 1000, rate);
                for (int offset = 0; offset < pcm.Length; offset += rate)   // half a second per answer
                    await Send(ws, new JsonObject
                    {
                        ["stream_id"] = id, ["audio"] = Convert.ToBase64String(pcm, offset, Math.Min(rate, pcm.Length - offset)),
                    });
                await Send(ws, new JsonObject { ["stream_id"] = id, ["terminated"] = true });
            }
            else if (message["audio_format"]?.GetValue<string>() != "pcm_s16le")
            {
                await Fail(ws, 400, "Only pcm_s16le is offered.", "invalid_request");
                return;
            }
            else streams[id] = message["sample_rate"]?.GetValue<int>() ?? 24000;
        }
        await Close(ws);
    }

    private static JsonObject Token(string text, bool final, string status, string language, bool diarize)
    {
        var token = new JsonObject
        {
            ["text"] = text, ["is_final"] = final, ["translation_status"] = status, ["language"] = language,
        };
        if (diarize) token["speaker"] = "1";
        return token;
    }

    /// <summary>The first channel's RMS level (0–1) and its pitch from the zero crossings.</summary>
    private static (double Level, double Hertz) Analyze(byte[] audio, bool floats, int channels, int rate)
    {
        int width = floats ? 4 : 2, frames = audio.Length / (width * channels);
        double sum = 0, previous = 0;
        int crossings = 0;
        for (int i = 0; i < frames; i++)
        {
            int at = i * width * channels;
            double sample = floats ? BitConverter.ToSingle(audio, at) : BitConverter.ToInt16(audio, at) / 32768.0;
            sum += sample * sample;
            if (i > 0 && (sample >= 0) != (previous >= 0)) crossings++;
            previous = sample;
        }
        return frames == 0 ? (0, 0) : (Math.Sqrt(sum / frames), crossings / 2.0 * rate / frames);
    }

    /// <summary>A 220 Hz tone as 16-bit mono PCM.</summary>
    private static byte[] Tone(int samples, int rate)
    {
        var pcm = new byte[samples * 2];
        for (int i = 0; i < samples; i++)
            BitConverter.TryWriteBytes(pcm.AsSpan(i * 2), (short)(8000 * Math.Sin(2 * Math.PI * 220 * i / rate)));
        return pcm;
    }

    private static async Task Fail(WebSocket ws, int code, string message, string? type = null)
    {
        var error = new JsonObject { ["error_code"] = code, ["error_message"] = message };
        if (type is not null) error["error_type"] = type;
        await Send(ws, error);
        await Close(ws);
    }

    private static Task Send(WebSocket ws, JsonObject message) =>
        ws.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);

    private static async Task Close(WebSocket ws)
    {
        try { await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
        catch (WebSocketException) { }
    }

    /// <summary>One whole message, or null when the peer closes.</summary>
    private static async Task<(byte[]? Bytes, WebSocketMessageType Type)> Read(WebSocket ws)
    {
        var buffer = new byte[64 * 1024];
        using var stream = new MemoryStream();
        try
        {
            WebSocketReceiveResult result;
            do
            {
                result = await ws.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close) return (null, result.MessageType);
                stream.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            return (stream.ToArray(), result.MessageType);
        }
        catch (WebSocketException) { return (null, WebSocketMessageType.Close); }
    }
}

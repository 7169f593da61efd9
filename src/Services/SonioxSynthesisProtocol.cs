/*
 * Translates between the Realtime TTS JSON wire format and the session's calls. It sets the bearer
 * header before connecting, builds a per-stream configuration frame and a text frame, and maps
 * each received text frame into a SynthesisMessage that carries an optional stream id, decoded PCM
 * and a terminated flag. Binary frames, error frames and audio whose length breaks the 16-bit mono
 * sample alignment each end in a SpeechPipelineException instead of a message.
 */
using System.Net.WebSockets;
using System.Text;
using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MineTec.Localization;

namespace MineTec.Services;

/// <summary>Wire contract for Soniox Realtime TTS; PCM arrives base64-encoded inside JSON text frames.</summary>
public sealed class SonioxSynthesisProtocol : ISpeechSynthesisProtocol
{
    public const string Model = "tts-rt-v2";
    public Uri Endpoint { get; internal init; } = new Uri("wss://tts-rt.soniox.com/tts-websocket");
    /// <summary>
    /// 24 kHz, 16-bit, mono, so BlockAlign is 2 bytes; the same sample rate is sent in each stream
    /// configuration.
    /// </summary>
    public WaveFormat OutputFormat { get; } = new(24000, 16, 1);

    public void Authenticate(ClientWebSocket socket, string temporaryKey)
        => socket.Options.SetRequestHeader("Authorization", "Bearer " + temporaryKey);

    /// <summary>
    /// Uses the model argument, not the Model constant; sample_rate comes from OutputFormat so the
    /// requested audio matches what MapResponse checks against.
    /// </summary>
    public string StreamConfiguration(string streamId, string language, string voice, string model)
    {
        var fields = new JObject
        {
            ["stream_id"] = streamId,
            ["model"] = model,
            ["language"] = language,
            ["voice"] = voice,
            ["audio_format"] = "pcm_s16le",
            ["sample_rate"] = OutputFormat.SampleRate,
        };
        return fields.ToString(Formatting.None);
    }

    /// <summary>
    /// end is sent as text_end, marking this text as the stream's last.
    /// </summary>
    public string TextMessage(string streamId, string text, bool end)
    {
        var fields = new JObject
        {
            ["stream_id"] = streamId,
            ["text"] = text,
            ["text_end"] = end,
        };
        return fields.ToString(Formatting.None);
    }

    public string KeepAlive() => "{\"keep_alive\":true}";

    public SynthesisMessage MapResponse(WebSocketMessageType type, byte[] payload)
    {
        if (type is not WebSocketMessageType.Text)
            throw new SpeechPipelineException(Loc.T("Err_TtsContract"));

        var json = JObject.Parse(Encoding.UTF8.GetString(payload));
        // A frame counts as an error if error_code is present and not JSON null, or if
        // error_message is non-blank; either alone is enough.
        if (json["error_code"] is { Type: not JTokenType.Null } ||
            !string.IsNullOrWhiteSpace(json["error_message"]?.ToString()))
        {
            var code = json["error_code"]?.ToString() ?? "";
            var category = json["error_type"]?.Type == JTokenType.String
                ? json["error_type"]!.Value<string>() ?? "" : "";
            // The category is inserted into localized strings; accept only a short
            // letter, digit and underscore value so a malformed frame cannot alter the message.
            if (category.Length > 50 || category.Any(c => !char.IsLetterOrDigit(c) && c != '_'))
                category = "";
            // Only 401 and 403 get the key-rejected message; any other code, including an empty
            // one, gets the generic rejection. Example: code 403 with category auth gives the
            // argument "403 auth", and with neither the argument trims to empty.
            bool authFailure = code is "401" or "403";
            throw new SpeechPipelineException(authFailure
                ? Loc.T("Err_TtsKeyRejected", (code + " " + category).Trim())
                : Loc.T("Err_TtsRejected", (code + " " + category).Trim()));
        }

        // stream_id is taken only when it is a JSON string; any other type yields null, which
        // ReceiveLoop treats as belonging to the current stream.
        string? streamId = json["stream_id"]?.Type == JTokenType.String
            ? json["stream_id"]!.Value<string>() : null;
        byte[]? audio = null;
        if (json["audio"]?.Type == JTokenType.String)
        {
            // Example: a decoded 4801-byte chunk fails the 2-byte alignment check, while 4800
            // bytes pass.
            audio = Convert.FromBase64String(json["audio"]!.Value<string>()!);
            // The negotiated output is always 16-bit mono. Frames split inside a sample
            // would replay as pitch-shifted or clipped audio, so reject them immediately.
            if (audio.Length % OutputFormat.BlockAlign != 0)
                throw new SpeechPipelineException(Loc.T(
                    "Err_TtsContract"));
        }
        // Only a JSON boolean true sets terminated; a string "true" or a missing field leaves it
        // false.
        bool terminated = json["terminated"] is JToken lifecycle
            && lifecycle.Type == JTokenType.Boolean && json["terminated"]!.Value<bool>();
        return new SynthesisMessage(streamId, audio, terminated);
    }
}

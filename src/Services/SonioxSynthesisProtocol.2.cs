/*
 * Builds the JSON text messages for a streaming speech-synthesis websocket and turns each reply
 * into a SynthesisMessage. A caller authenticates the socket with a bearer header, sends a stream
 * configuration, then sends text under the same stream id. Each received frame goes to
 * MapResponse, which throws on binary frames or provider errors and otherwise returns the stream
 * id, decoded PCM audio and the terminated flag.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NAudio.Wave;
using MineTec.Localization;

namespace MineTec.Services
{
    public sealed class SonioxSynthesisProtocol : ISpeechSynthesisProtocol
    {
        public const string Model = "tts-rt-v2";
        public Uri Endpoint => new Uri("wss://tts-rt.soniox.com/tts-websocket");
        /// <summary>
        /// This is 24 kHz, 16-bit mono, so BlockAlign is 2 bytes and decoded audio must split into
        /// whole samples.
        /// </summary>
        public WaveFormat OutputFormat { get; } = new WaveFormat(24_000, 16, 1);
        public void Authenticate(ClientWebSocket socket, string temporaryKey) =>
            socket.Options.SetRequestHeader("Authorization", "Bearer " + temporaryKey);
        public string StreamConfiguration(string streamId, string language, string voice, string model) => new JObject {
            ["stream_id"] = streamId, ["model"] = model, ["language"] = language, ["voice"] = voice,
            ["audio_format"] = "pcm_s16le", ["sample_rate"] = OutputFormat.SampleRate
        }.ToString(Formatting.None);
        public string TextMessage(string streamId, string text, bool end) => new JObject {
            ["stream_id"] = streamId, ["text"] = text, ["text_end"] = end
        }.ToString(Formatting.None);
        public string KeepAlive() => "{\"keep_alive\":true}";
        public SynthesisMessage MapResponse(WebSocketMessageType type, byte[] payload)
        {
            if (type != WebSocketMessageType.Text) throw new SpeechPipelineException(Loc.T("Err_TtsContract"));
            var json = JObject.Parse(Encoding.UTF8.GetString(payload));
            // A reply counts as an error if error_code is present and not JSON null, or if
            // error_message has non-whitespace text.
            if ((json["error_code"] is JToken e && e.Type != JTokenType.Null) || !string.IsNullOrWhiteSpace(json["error_message"]?.ToString()))
            {
                var code = json["error_code"]?.ToString() ?? "";
                var errorType = json["error_type"]?.Type == JTokenType.String ? (string)json["error_type"]! : "";
                // error_type is put into the user-facing message only if it is at most 50 letters,
                // digits or underscores; otherwise it is dropped.
                if (errorType.Length > 50 || errorType.Any(c => !char.IsLetterOrDigit(c) && c != '_')) errorType = "";
                var auth = code == "401" || code == "403";
                throw new SpeechPipelineException(auth ? Loc.T("Err_TtsKeyRejected", (code + " " + errorType).Trim()) :
                    Loc.T("Err_TtsRejected", (code + " " + errorType).Trim()));
            }
            var streamId = json["stream_id"]?.Type == JTokenType.String ? (string)json["stream_id"]! : null;
            byte[]? audio = null;
            if (json["audio"]?.Type == JTokenType.String)
            {
                audio = Convert.FromBase64String((string)json["audio"]!);
                if (audio.Length % OutputFormat.BlockAlign != 0) throw new SpeechPipelineException(Loc.T(""));
            }
            return new SynthesisMessage(streamId, audio,
                json["terminated"]?.Type == JTokenType.Boolean && (bool)json["terminated"]!);
        }
    }
}

using System.Net.WebSockets;
using MineTec.com.Services;
using MineTec.Localization;
using MineTec.Services;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MineTec.Tests;

public class SpokenReplyTests
{
    /// <summary>The program's synthesis protocol, with its socket address pointed at the stand-in.</summary>
    private sealed class StubSynthesis : ISpeechSynthesisProtocol
    {
        private readonly SonioxSynthesisProtocol _real = new();
        public Uri Endpoint => new($"ws://{Stub.Address.Authority}/tts-websocket");
        public WaveFormat OutputFormat => _real.OutputFormat;
        public void Authenticate(ClientWebSocket socket, string temporaryKey) => _real.Authenticate(socket, temporaryKey);
        public string StreamConfiguration(string streamId, string language, string voice, string model) =>
            _real.StreamConfiguration(streamId, language, voice, model);
        public string TextMessage(string streamId, string text, bool end) => _real.TextMessage(streamId, text, end);
        public string KeepAlive() => _real.KeepAlive();
        public SynthesisMessage MapResponse(WebSocketMessageType type, byte[] payload) => _real.MapResponse(type, payload);
    }

    [Fact]
    public async Task SpokenReply_SpeaksUtteranceAs16BitAudio()
    {
        var session = await Stub.SignInAsync("reply@example.com", minutes: 5);
        var start = await new AuthService().StartLiveCaptionAsync(session, "speak", true, "Emma");
        var tts = new SonioxTtsService(new StubSynthesis());
        using var audio = new MemoryStream();
        tts.AudioReceived += bytes => audio.Write(bytes);
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await tts.Connect(start["tts_api_key"]!.Value<string>()!, "en", "Emma", cts.Token);
        var receive = tts.ReceiveLoop(cts.Token);

        await tts.SpeakAsync("Hello there", cts.Token);
        cts.Cancel();
        tts.Stop();

        Assert.Equal(24000, tts.OutputFormat.SampleRate);
        Assert.Equal(11 * 24000 * 60 / 1000 * 2, audio.Length);   // 60 ms a character, 16-bit
    }

    [Fact]
    public async Task SpokenReply_RejectedKey_FailsWithKeyMessage()
    {
        var tts = new SonioxTtsService(new StubSynthesis());
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await tts.Connect("not-a-key", "en", "Emma", cts.Token);
        var error = await Assert.ThrowsAsync<SpeechPipelineException>(() => tts.ReceiveLoop(cts.Token));
        Assert.Equal(Loc.T("Err_TtsKeyRejected", "401 unauthorized"), error.Message);
        tts.Stop();
    }

    [Fact]
    public void SynthesisAnswer_SplitSample_IsRefused()
    {
        var protocol = new SonioxSynthesisProtocol();
        var odd = System.Text.Encoding.UTF8.GetBytes(new JObject { ["stream_id"] = "u1", ["audio"] = Convert.ToBase64String(new byte[3]) }.ToString());
        Assert.Throws<SpeechPipelineException>(() => protocol.MapResponse(WebSocketMessageType.Text, odd));
        Assert.Throws<SpeechPipelineException>(() => protocol.MapResponse(WebSocketMessageType.Binary, new byte[2]));
    }
}

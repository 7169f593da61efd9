/*
 * Tests spoken replies: SonioxTtsService connects with the synthesis key from a speak start, and
 * audio arrives through AudioReceived. A rejected key fails the receive loop with a localized
 * message, and the protocol refuses audio that does not split into whole 16-bit samples.
 */
using System.Net.WebSockets;
using MineTec.com.Services;
using MineTec.Localization;
using MineTec.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MineTec.Tests;

public class SpokenReplyTests
{
    /// <summary>
    /// Points synthesis at the local server's socket instead of its default endpoint.
    /// </summary>
    private static SonioxSynthesisProtocol StubSynthesis() => new() { Endpoint = new($"ws://{Stub.Address.Authority}/tts-websocket") };

    [Fact]
    public async Task SpokenReply_SpeaksUtteranceAs16BitAudio()
    {
        var session = await Stub.SignInAsync("reply@example.com", minutes: 5);
        var start = await new AuthService().StartLiveCaptionAsync(session, "speak", true, "Emma");
        var tts = new SonioxTtsService(StubSynthesis());
        using var audio = new MemoryStream();
        tts.AudioReceived += bytes => audio.Write(bytes);
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await tts.Connect(start["tts_api_key"]!.Value<string>()!, "en", "Emma", cts.Token);
        // Receiving runs in the background, and SpeakAsync completes while it delivers the audio.
        _ = tts.ReceiveLoop(cts.Token);

        await tts.SpeakAsync("Hello there", cts.Token);
        cts.Cancel();
        tts.Stop();

        Assert.Equal(24000, tts.OutputFormat.SampleRate);
        // 11 characters × 60 ms × 24 samples per ms × 2 bytes gives 31680 bytes.
        Assert.Equal(11 * 24000 * 60 / 1000 * 2, audio.Length);   // 60 ms a character, 16-bit
    }

    [Fact]
    public async Task SpokenReply_RejectedKey_FailsWithKeyMessage()
    {
        var tts = new SonioxTtsService(StubSynthesis());
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await tts.Connect("not-a-key", "en", "Emma", cts.Token);
        var error = await Assert.ThrowsAsync<SpeechPipelineException>(() => tts.ReceiveLoop(cts.Token));
        // The message is formatted with the server's status text.
        Assert.Equal(Loc.T("Err_TtsKeyRejected", "401 unauthorized"), error.Message);
        tts.Stop();
    }

    [Fact]
    public void SynthesisAnswer_SplitSample_IsRefused()
    {
        var protocol = new SonioxSynthesisProtocol();
        // Three bytes can't hold whole 16-bit samples.
        var odd = System.Text.Encoding.UTF8.GetBytes(new JObject { ["stream_id"] = "u1", ["audio"] = Convert.ToBase64String(new byte[3]) }.ToString());
        Assert.Throws<SpeechPipelineException>(() => protocol.MapResponse(WebSocketMessageType.Text, odd));
        // A binary frame is refused as well, even with an even length.
        Assert.Throws<SpeechPipelineException>(() => protocol.MapResponse(WebSocketMessageType.Binary, new byte[2]));
    }
}

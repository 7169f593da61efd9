using NAudio.Wave;
using System.Net.WebSockets;
using System.Text.Json;
namespace MineTec.Services;
public interface ISpeechSynthesisProtocol
{
    Uri Endpoint { get; }
    WaveFormat OutputFormat { get; }
    void Authenticate(ClientWebSocket socket, string temporaryKey);
    string StreamConfiguration(string streamId, string language, string voice, string model);
    string TextMessage(string streamId, string text, bool end);
    string KeepAlive();
    SynthesisMessage MapResponse(WebSocketMessageType type, byte[] payload);
}

/// <summary>One answer of the synthesis socket: the stream it belongs to (null when it names
/// none), its decoded audio, and whether that stream has terminated.</summary>
public sealed record SynthesisMessage(string? StreamId, byte[]? Audio, bool Terminated);

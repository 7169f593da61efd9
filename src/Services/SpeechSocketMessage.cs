/*
 * Reads one complete WebSocket message by receiving 16 KB chunks into a memory stream until
 * EndOfMessage, then returns its type and joined bytes. A close frame, a type change between
 * frames or a total above 4 MB throws SpeechPipelineException.
 */
using System.IO;
using System.Net.WebSockets;
using MineTec.Localization;

namespace MineTec.Services;

/// <summary>One raw WebSocket message, reassembled across frames and bounded as a whole.</summary>
internal static class SpeechSocketMessage
{
    internal static async Task<(WebSocketMessageType Type, byte[] Payload)> ReadAsync(
        ClientWebSocket ws, CancellationToken token)
    {
        byte[] buffer = new byte[16 * 1024];
        using var stream = new MemoryStream();
        WebSocketMessageType? type = null;
        WebSocketReceiveResult result;
        do
        {
            result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), token);
            if (result.MessageType == WebSocketMessageType.Close)
                throw new SpeechPipelineException(Localization.Loc.T("Err_ProviderClosed"));

            type ??= result.MessageType;
            // The size check runs before writing, so exactly 4,194,304 bytes is accepted and one
            // byte more is rejected.
            if (type != result.MessageType || stream.Length + result.Count > 4L * 1024 * 1024)
                throw new SpeechPipelineException(Localization.Loc.T("Err_ProviderFraming"));
            stream.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);

        return (type!.Value, stream.ToArray());
    }
}

/*
 * Declares a start, heartbeat and stop contract for live caption sessions, plus the kinds of
 * failure a call can report.
 */
using MineTec.com.Models;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
namespace MineTec.com.Services;
public interface ILiveCaptionApi
{
    Task<StartLiveCaptionResponse> StartAsync(AuthSession session, CancellationToken cancellationToken = default);
    Task<LiveCaptionStatusResponse> HeartbeatAsync(AuthSession session, int sessionId, CancellationToken cancellationToken = default);
    Task<LiveCaptionStatusResponse> StopAsync(AuthSession session, int sessionId, CancellationToken cancellationToken = default);
}
/// <summary>
/// Separates status-based failures such as rate limiting from rejected, malformed, timed-out and
/// transport-level failures.
/// </summary>
public enum LiveCaptionApiError
{
    AuthenticationRequired, Forbidden, RateLimited, ServerError,
    HttpError, Rejected, InvalidResponse, Timeout, Transport
}

/*
 * Keeps a live-caption session alive by POSTing its session ID with the Bearer token to a
 * caller-supplied URL every 30 seconds on a background loop. Start launches the loop once, and
 * StopAsync cancels it and waits for it to end. The shared _running flag lets Start be called
 * again after either. Each reply may report remaining minutes through RemainingMinutesUpdated.
 * Three failures in a row raise HeartbeatLost and end the loop, while any success resets the
 * count.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MineTec.com.Models;
using MineTec.Services;

namespace MineTec.com.Services
{
    public sealed class HeartbeatService : IDisposable
    {
        // A single shared HttpClient with its own timeout.
        private static readonly HttpClient Http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        private readonly string _heartbeatUrl;
        private readonly string _sessionToken;
        private readonly int _liveCaptionSessionId;
        private readonly DiagnosticLogger _diagnostics;

        private CancellationTokenSource _cts;
        private Task _heartbeatTask;
        // 0 = stopped, 1 = running; avoids launching duplicate loops if Start() is called twice.
        private int _running;

        // Raised after three consecutive heartbeat failures.
        public event Action<string> HeartbeatLost;

        // Raised when the server returns the current remaining minutes for the active session.
        public event Action<decimal> RemainingMinutesUpdated;

        public HeartbeatService(
            string heartbeatUrl,
            AuthSession session,
            int liveCaptionSessionId,
            DiagnosticLogger diagnostics = null)
        {
            // Inputs are checked up front, so the loop never starts without a URL, a token and a
            // positive session ID.
            if (string.IsNullOrWhiteSpace(heartbeatUrl))
                throw new ArgumentException("Heartbeat URL is required.", nameof(heartbeatUrl));

            if (session is null || string.IsNullOrWhiteSpace(session.SessionToken))
                throw new ArgumentException("An authenticated session is required.", nameof(session));

            if (liveCaptionSessionId <= 0)
                throw new ArgumentOutOfRangeException(nameof(liveCaptionSessionId));

            _heartbeatUrl = heartbeatUrl;
            // Only the token string is kept, so the loop keeps using the token that was current at
            // construction.
            _sessionToken = session.SessionToken;
            _liveCaptionSessionId = liveCaptionSessionId;
            _diagnostics = diagnostics;
        }

        public void Start()
        {
            // Exchange sets the flag and returns its old value, so a second Start while running
            // returns without creating another loop.
            if (Interlocked.Exchange(ref _running, 1) == 1)
                return;

            _cts = new CancellationTokenSource();
            // The task is not awaited here. RunAsync handles its own exceptions, and StopAsync
            // awaits the task.
            _heartbeatTask = RunAsync(_cts.Token);
        }

        private async Task RunAsync(CancellationToken token)
        {
            var consecutiveFailures = 0;

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // The delay comes first, so the first heartbeat goes out 30 seconds after
                    // Start rather than immediately.
                    await Task.Delay(TimeSpan.FromSeconds(30), token);

                    try
                    {
                        using var request = new HttpRequestMessage(
                            HttpMethod.Post,
                            _heartbeatUrl);

                        request.Headers.Authorization =
                            new AuthenticationHeaderValue("Bearer", _sessionToken);

                        request.Content = new StringContent(
                            JsonConvert.SerializeObject(
                                new { session_id = _liveCaptionSessionId }),
                            Encoding.UTF8,
                            "application/json");

                        // A 15-second HttpClient timeout surfaces as an OperationCanceledException
                        // while the token is not cancelled. It therefore falls to the general
                        // catch and counts as a failure.
                        using var response = await Http.SendAsync(request, token);
                        var content = await response.Content.ReadAsStringAsync();

                        if (!response.IsSuccessStatusCode)
                            throw new Exception(
                                $"Heartbeat HTTP {(int)response.StatusCode}: {ShortBody(content)}");

                        JObject json;
                        try
                        {
                            json = JObject.Parse(content);
                        }
                        catch
                        {
                            throw new Exception("Heartbeat endpoint returned invalid JSON.");
                        }

                        // User may have pressed Stop while the request was in flight;
                        // don't report remaining minutes afterward.
                        if (!token.IsCancellationRequested &&
                            decimal.TryParse(
                                (json["remaining_minutes"] as JValue)?.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture,
                                out var remainingMinutes))
                        {
                            RemainingMinutesUpdated?.Invoke(remainingMinutes);
                        }

                        // Remaining minutes were already reported above, so a reply with success
                        // false can still update them before it counts as a failure.
                        var success = json["success"]?.Value<bool>() ?? false;
                        if (!success)
                            throw new Exception(
                                json["error"]?.ToString() ?? "Heartbeat rejected by server.");

                        // Log a recovery after prior failures, otherwise a plain success.
                        if (consecutiveFailures > 0)
                            _diagnostics?.Info("HEARTBEAT_RECOVERED", _liveCaptionSessionId,
                                new { previous_failures = consecutiveFailures });
                        else
                            _diagnostics?.Info("HEARTBEAT_OK", _liveCaptionSessionId,
                                new { message = "Heartbeat accepted" });

                        consecutiveFailures = 0;
                    }
                    catch (OperationCanceledException) when (token.IsCancellationRequested)
                    {
                        // Stopped by user / cleanup: don't count this as a failure.
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Worked timeline: failures at 30, 60 and 90 seconds after Start reach the
                        // limit on the third, but a success in between resets the count to zero.
                        consecutiveFailures++;

                        _diagnostics?.Warning(
                            "HEARTBEAT_FAILED",
                            _liveCaptionSessionId,
                            new
                            {
                                consecutive_failures = consecutiveFailures,
                                error_type = ex.GetType().Name,
                                error = ex.Message
                            });

                        // HeartbeatLost is raised once, and the loop then ends without sending
                        // further requests.
                        if (consecutiveFailures >= 3)
                        {
                            _diagnostics?.Error(
                                "HEARTBEAT_LOST",
                                _liveCaptionSessionId,
                                new
                                {
                                    consecutive_failures = consecutiveFailures,
                                    reason = "3 consecutive failures"
                                });

                            HeartbeatLost?.Invoke(
                                "Heartbeat failed 3 consecutive times. Last error: " + ex.Message);

                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Task.Delay or the loop itself was cancelled: normal shutdown.
            }
            finally
            {
                // Clear flag only when this task exits, so a restart via Start() is possible again.
                Interlocked.Exchange(ref _running, 0);
            }
        }

        public async Task StopAsync()
        {
            // Fields are copied to locals first and cleared only after the loop has finished.
            var cts = _cts;
            var task = _heartbeatTask;

            if (cts is null)
                return;

            // The loop may already have ended on its own after HeartbeatLost; in that case
            // awaiting the completed task returns at once.
            cts.Cancel();

            if (task is not null)
            {
                try { await task; }
                catch (OperationCanceledException) { }
            }

            cts.Dispose();
            _cts = null;
            _heartbeatTask = null;

            Interlocked.Exchange(ref _running, 0);
        }

        /// <summary>
        /// Only requests cancellation. It neither waits for the loop nor disposes the token source;
        /// StopAsync does both.
        /// </summary>
        public void Dispose()
        {
            _cts?.Cancel();
        }

        private static string ShortBody(string body)
        {
            // Truncates error bodies to 250 characters for the failure log.
            if (string.IsNullOrWhiteSpace(body)) return string.Empty;
            return body.Length <= 250 ? body : body.Substring(0, 250);
        }
    }
}

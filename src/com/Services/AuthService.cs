/*
 * Talks to the sign-in and live-caption web endpoints and turns their answers into AuthSession
 * values, parsed JSON objects or dedicated exception types. Sign-in is SendOtpAsync followed by
 * VerifyOtpAsync, whose AuthSession carries the bearer token that the later calls need; methods
 * that take a session throw or return early when its token is blank. Generic POSTs go through
 * PostJsonAsync or PostLiveCaptionJsonAsync, which serialize the payload, check the HTTP status
 * and parse the body. The voices, update and summary calls build their own requests so they can
 * map each failure to a specific exception or to null. All instances share two static HttpClients,
 * one with a 20 second timeout and one with 120 seconds for summaries.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MineTec.com.Models;
using MineTec.Localization;
using MineTec.Services;

namespace MineTec.com.Services
{
    /// <summary>
    /// Thrown when the server answers HTTP 403 with the error "email_not_allowed" for the signed-in address.
    /// </summary>
    public sealed class EmailNotAllowedException : Exception
    {
        public const string ErrorCode = "email_not_allowed";

        public EmailNotAllowedException(string endpoint)
            : base(Loc.T("Err_EmailNotAllowed"))
        {
            Endpoint = endpoint;
        }

        public string Endpoint { get; }

        /// <summary>
        /// Needs both conditions: status 403 and a JSON body whose "error" is the string
        /// "email_not_allowed". A 403 with another error, a non-string error or an unparsable body
        /// returns false, so the caller falls back to its generic handling.
        /// </summary>
        internal static bool Matches(int status, string body)
        {
            if (status != (int)System.Net.HttpStatusCode.Forbidden || string.IsNullOrWhiteSpace(body)) return false;
            try
            {
                var json = JObject.Parse(body);
                // The type check comes first so that a numeric or object "error" cannot be read as
                // a string.
                return json["error"]?.Type == JTokenType.String && json["error"]!.Value<string>() == ErrorCode;
            }
            catch (JsonException) { return false; }
        }
    }

    /// <summary>
    /// Thrown when the server answers HTTP 401: the stored session is no longer valid.
    /// </summary>
    public sealed class SessionExpiredException : Exception
    {
        public SessionExpiredException(string endpoint)
            : base(Loc.T("Err_InvalidLogin"))
        {
            Endpoint = endpoint;
        }

        public string Endpoint { get; }
    }

    /// <summary>
    /// Thrown when voices.php cannot give a catalog; the reason says why ("network", "HTTP 500"…).
    /// </summary>
    public sealed class VoicesUnavailableException : Exception
    {
        public VoicesUnavailableException(string reason)
            : base("The voice catalog is unavailable: " + reason)
        {
        }
    }

    /// <summary>
    /// Thrown when summarize.php gives no summary; Reason is "not_available",
    /// "insufficient_minutes", "too_long" or "failed".
    /// </summary>
    public sealed class MeetingSummaryException : Exception
    {
        public MeetingSummaryException(string reason)
            : base("The meeting summary failed: " + reason)
        {
            Reason = reason;
        }

        public string Reason { get; }
    }

    /// <summary>
    /// Every method works against the static clients below, so instances hold no state of their
    /// own.
    /// </summary>
    public sealed class AuthService
    {
        private const string AuthBaseUrl = "https://www.minetec.example/livecaption/auth/";
        private const string LiveCaptionBaseUrl = "https://www.minetec.example/livecaption/";
        /// <summary>
        /// Limit on transcript length in UTF-16 chars. SummarizeMeetingAsync checks it before
        /// sending, so a longer transcript never reaches the server.
        /// </summary>
        public const int MaxSummaryChars = 200000;

        /// <summary>
        /// Not readonly, so UseHandlerForTests can replace it. Every request except summarize.php
        /// goes through this client.
        /// </summary>
        private static HttpClient Http = new()
        {
            Timeout = TimeSpan.FromSeconds(20)
        };

        // Dedicated client for summarize.php only: a summary can take longer than the 20 second timeout
        // every other request uses, so it gets a client of its own with a two-minute timeout.
        private static HttpClient SummaryHttp = new()
        {
            Timeout = TimeSpan.FromSeconds(120)
        };

        /// <summary>
        /// Swap both clients for tests. Real code never calls this, so the production clients are untouched.
        /// </summary>
        internal static void UseHandlerForTests(HttpMessageHandler handler)
        {
            Http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) };
            // Both clients get the same handler, so a test sees summary requests and all other
            // requests in one place.
            SummaryHttp = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(120) };
        }

        /// <summary>
        /// Completes without a value. It throws if the HTTP status fails, the body is not JSON, or
        /// "success" is not true.
        /// </summary>
        public async Task SendOtpAsync(string email, string deviceId)
        {
            var payload = new
            {
                email,
                device_id = deviceId
            };

            var response = await PostJsonAsync(AuthBaseUrl + "send-otp.php", payload);
            EnsureSuccess(response);
        }

        /// <summary>
        /// Turns a verified code into an AuthSession. The server reply must pass EnsureSuccess,
        /// contain a "user" object and give a non-blank session_token and user id, or this throws.
        /// </summary>
        public async Task<AuthSession> VerifyOtpAsync(string email, string otp, string deviceId)
        {
            var payload = new
            {
                email,
                otp,
                device_id = deviceId
            };

            var response = await PostJsonAsync(AuthBaseUrl + "verify-otp.php", payload);
            EnsureSuccess(response);

            // The response nests these fields under "user", including quota_minutes.
            if (response["user"]?.Type != JTokenType.Object)
            {
                throw new Exception("Could not read the user object from the server response. Check Output > Debug in Visual Studio.");
            }

            var user = (JObject)response["user"]!;

            var sessionToken = (string?)response["session_token"];
            // Takes "user_id" and falls back to "id" when the first key is missing.
            var userId = (string?)user["user_id"] ?? (string?)user["id"];

            if (string.IsNullOrWhiteSpace(sessionToken))
            {
                throw new Exception("The server response is missing session_token.");
            }

            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new Exception("The server response is missing user_id.");
            }

            decimal remainingMinutes = 0;
            // Prefers quota_minutes over remaining_minutes. When both are missing or JSON null,
            // the balance stays 0.
            var quotaToken = user["quota_minutes"] ?? user["remaining_minutes"];
            if (quotaToken != null && quotaToken.Type != JTokenType.Null)
            {
                remainingMinutes = quotaToken.Value<decimal>();
            }

            return new AuthSession
            {
                SessionToken = sessionToken,
                UserId = userId,
                Email = (string?)user["email"] ?? email,
                DeviceId = deviceId,
                RemainingMinutes = remainingMinutes,
                SavedAtUtc = DateTime.UtcNow
            };
        }
        /// <summary>
        /// Makes the same verify-otp.php call as VerifyOtpAsync. It reads tokens with ToString and
        /// uses one check for both the token and the user id.
        /// </summary>
        public async Task<AuthSession> VerifyOtpAsync33(string email, string otp, string deviceId)
        {
            var payload = new
            {
                email = email,
                otp = otp,
                device_id = deviceId
            };

            var response = await PostJsonAsync(AuthBaseUrl + "verify-otp.php", payload);
            EnsureSuccess(response);

            // The "as" cast gives null both when "user" is missing and when it is not an object,
            // so either case hits the throw below.
            var user = response["user"] as JObject;
            if (user == null)
            {
                throw new Exception("The server response is missing user details.");
            }

            var sessionToken = response["session_token"]?.ToString();
            var userId = user["user_id"]?.ToString() ?? user["id"]?.ToString();

            if (string.IsNullOrWhiteSpace(sessionToken) || string.IsNullOrWhiteSpace(userId))
            {
                throw new Exception("The server response is missing session_token or user_id.");
            }

            return new AuthSession
            {
                SessionToken = sessionToken,
                UserId = userId,
                Email = user["email"]?.ToString() ?? email,

                DeviceId = deviceId,
                RemainingMinutes = user["quota_minutes"]?.Value<decimal>()
                                   ?? user["remaining_minutes"]?.Value<decimal>()
                                   ?? 0,

                SavedAtUtc = DateTime.UtcNow
            };
        }

        /// <summary>
        /// With no session or a blank token it returns without any request. It does not call
        /// EnsureSuccess, so a reply of "success": false does not throw, but an HTTP failure or
        /// invalid JSON still does.
        /// </summary>
        public async Task LogoutAsync(AuthSession session)
        {
            if (session == null || string.IsNullOrWhiteSpace(session.SessionToken))
                return;

            var payload = new
            {
                device_id = session.DeviceId
            };

            await PostJsonAsync(AuthBaseUrl + "logout.php", payload, session.SessionToken);
        }

        // mode is optional; mode, tts and tts_voice are sent only when a mode is given.
        public async Task<JObject> StartLiveCaptionAsync(AuthSession session,
            string? mode = null, bool wantVoice = false, string? ttsVoice = null)
        {
            // Throws InvalidOperationException before any request when the token is blank.
            ValidateSession(session);

            var payload = new JObject { ["device_id"] = session.DeviceId };
            // With no mode, the payload is only {"device_id": ...}. The tts flag and voice are
            // left out entirely.
            if (mode is not null)
            {
                payload["mode"] = mode;
                payload["tts"] = wantVoice;
                // A voice is sent for "speak" even when wantVoice is false. In that case the
                // payload has "tts": false together with "tts_voice". The voice is also dropped
                // when VoiceCatalog.IsValidId rejects it.
                if (wantVoice || mode == "speak")
                {
                    if (VoiceCatalog.IsValidId(ttsVoice))
                        payload["tts_voice"] = ttsVoice;
                }
            }

            return await PostLiveCaptionJsonAsync("api.php", payload, session.SessionToken);
        }

        /// <summary>
        /// Every failure ends in a typed exception: SessionExpiredException on 401,
        /// EmailNotAllowedException on the matching 403, and VoicesUnavailableException with a
        /// short reason for anything else.
        /// </summary>
        public async Task<VoicesResponse> GetVoicesAsync(AuthSession session)
        {
            ValidateSession(session);

            using var request = new HttpRequestMessage(HttpMethod.Get, LiveCaptionBaseUrl + "voices.php");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.SessionToken);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            HttpResponseMessage response;
            try
            {
                response = await Http.SendAsync(request);
            }
            catch (HttpRequestException)
            {
                throw new VoicesUnavailableException("network");
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its own 20 second timeout as a TaskCanceledException, so that
                // case is labelled "timeout".
                throw new VoicesUnavailableException("timeout");
            }

            using (response)
            {
                // The body is read before any status check because the 403 test needs it.
                var body = await response.Content.ReadAsStringAsync();

                // The order matters. A 401 is reported as an expired session before the email
                // check, and the email check runs before the generic status failure so it is not
                // swallowed by it.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new SessionExpiredException("voices.php");
                if (EmailNotAllowedException.Matches((int)response.StatusCode, body))
                    throw new EmailNotAllowedException("voices.php");
                if (!response.IsSuccessStatusCode)
                    throw new VoicesUnavailableException("HTTP " + (int)response.StatusCode);

                VoicesResponse? payload;
                try { payload = JsonConvert.DeserializeObject<VoicesResponse>(body); }
                catch (JsonException) { throw new VoicesUnavailableException("invalid JSON"); }

                // A body of "null" deserializes to null. It is treated the same as a reply with
                // success set to false.
                if (payload is null || !payload.Success)
                    throw new VoicesUnavailableException("rejected");

                // Only the result of VoiceCatalog.Sanitize reaches callers, never the raw
                // deserialized payload.
                return VoiceCatalog.Sanitize(payload);
            }
        }

        /// <summary>
        /// Returns null rather than throwing for any failure: a non-success status, invalid JSON, a
        /// network error or a timeout. This request sends no bearer token.
        /// </summary>
        public async Task<MineTec.Services.AppUpdate?> CheckForUpdateAsync()
        {
            try
            {
                // The current version is escaped because it goes into a query string.
                var url = LiveCaptionBaseUrl + "app-version.php?platform=windows&version="
                          + Uri.EscapeDataString(MineTec.Services.AppUpdate.Current.ToString());
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                using var response = await Http.SendAsync(request);
                if (!response.IsSuccessStatusCode) return null;

                var body = await response.Content.ReadAsStringAsync();
                return MineTec.Services.AppUpdate.Parse(JObject.Parse(body), MineTec.Services.AppUpdate.Current);
            }
            catch
            {
                // An unreachable server must not block the user: the app keeps working without the check.
                return null;
            }
        }

        /// <summary>
        /// Summarize the meeting transcript on the server for the signed-in user. Returns the summary and,
        /// when the server reports it, the remaining minute balance.
        /// </summary>
        public async Task<(string Summary, decimal? Remaining)> SummarizeMeetingAsync(
            AuthSession session, string transcript, string language)
        {
            ValidateSession(session);

            // Example: a 200001-char transcript throws "too_long" here, and no request is sent.
            if (transcript.Length > MaxSummaryChars)
                throw new MeetingSummaryException("too_long");

            using var request = new HttpRequestMessage(HttpMethod.Post, LiveCaptionBaseUrl + "summarize.php");

            var payload = new JObject
            {
                ["transcript"] = transcript,
                ["language"] = language,
                ["device_id"] = session.DeviceId,
            };

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.SessionToken);
            request.Content = new StringContent(payload.ToString(Formatting.None), Encoding.UTF8, "application/json");

            HttpResponseMessage response;
            try
            {
                // Uses the 120 second client, so a slow summary is not cut off at the 20 seconds
                // used elsewhere.
                response = await SummaryHttp.SendAsync(request);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // Both network errors and timeouts become "failed", so callers only have to handle
                // MeetingSummaryException.
                throw new MeetingSummaryException("failed");
            }

            using (response)
            {
                var body = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new SessionExpiredException("summarize.php");
                if (EmailNotAllowedException.Matches((int)response.StatusCode, body))
                    throw new EmailNotAllowedException("summarize.php");

                // A 404 means the endpoint is absent and is reported as "not_available". A body
                // that is not JSON is reported the same way.
                if (response.StatusCode == HttpStatusCode.NotFound)
                    throw new MeetingSummaryException("not_available");

                JObject json;
                try { json = JObject.Parse(body); }
                catch (JsonException) { throw new MeetingSummaryException("not_available"); }

                // A server error code of insufficient_minutes or too_long is passed through as the
                // Reason whatever the HTTP status. Any other error code falls through to the
                // "failed" check below.
                var error = json["error"]?.Type == JTokenType.String ? json["error"]!.Value<string>() : null;
                if (error == "insufficient_minutes" || error == "too_long")
                    throw new MeetingSummaryException(error!);

                var summary = json["summary"]?.Type == JTokenType.String ? json["summary"]!.Value<string>() : null;
                // Success needs all three: a 2xx status, "success": true and a non-blank string
                // summary.
                if (!response.IsSuccessStatusCode || json["success"]?.Value<bool>() != true
                    || string.IsNullOrWhiteSpace(summary))
                    throw new MeetingSummaryException("failed");

                // The balance is formatted and parsed with the invariant culture, so a JSON 12.5
                // becomes 12.5m. A missing key, a non-value token or a non-numeric string gives
                // null instead of throwing.
                decimal? remaining = decimal.TryParse((json["remaining_minutes"] as JValue)?.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var value) ? value : null;

                // The summary is trimmed, so leading and trailing whitespace from the server does
                // not reach the caller.
                return (summary!.Trim(), remaining);
            }
        }

        /// <summary>
        /// HeartbeatLiveCaptionAsync and StopLiveCaptionAsync send only the numeric session id. The
        /// caller's token goes in the Authorization header.
        /// </summary>
        public async Task<JObject> HeartbeatLiveCaptionAsync(
            AuthSession session,
            int liveCaptionSessionId)
        {
            var payload = new
            {
                session_id = liveCaptionSessionId
            };

            return await PostLiveCaptionJsonAsync(
                "heartbeat.php",
                payload,
                GetSessionToken(session));
        }

        public async Task<JObject> StopLiveCaptionAsync(
            AuthSession session,
            int liveCaptionSessionId)
        {
            var payload = new
            {
                session_id = liveCaptionSessionId
            };

            return await PostLiveCaptionJsonAsync(
                "stop.php",
                payload,
                GetSessionToken(session));
        }

        /// <summary>
        /// Shared path for live-caption POSTs. It throws on a non-2xx status, a body that is not
        /// JSON, or a "success" that is not true, and otherwise returns the parsed object.
        /// </summary>
        private static async Task<JObject> PostLiveCaptionJsonAsync(
            string path,
            object payload,
            string bearerToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, LiveCaptionBaseUrl + path);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            request.Content = new StringContent(
                JsonConvert.SerializeObject(payload),
                Encoding.UTF8,
                "application/json");

            using var response = await Http.SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // A 401 gets no special handling here, unlike in GetVoicesAsync and
                // SummarizeMeetingAsync. It ends up in the generic exception on the next line.
                if (EmailNotAllowedException.Matches((int)response.StatusCode, body))
                    throw new EmailNotAllowedException(path);
                // The message includes the endpoint path and at most 250 chars of the body, so it
                // stays readable.
                throw new Exception(path + " failed (HTTP " + (int)response.StatusCode + "): " + ShortBody(body));
            }

            JObject json;
            try
            {
                json = JObject.Parse(body);
            }
            catch
            {
                throw new Exception(path + " returned invalid JSON.");
            }

            EnsureSuccess(json);
            return json;
        }


        /// <summary>
        /// Unlike PostLiveCaptionJsonAsync, this does not call EnsureSuccess. Each caller decides
        /// how to treat "success": false.
        /// </summary>
        private static async Task<JObject> PostJsonAsync(
            string url,
            object payload,
            string? bearerToken = null)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Content = new StringContent(
                JsonConvert.SerializeObject(payload),
                Encoding.UTF8,
                "application/json");

            // The Authorization header is added only for a non-blank token, so SendOtpAsync and
            // VerifyOtpAsync go out unauthenticated.
            if (!string.IsNullOrWhiteSpace(bearerToken))
            {
                request.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", bearerToken);
            }

            using var response = await Http.SendAsync(request);

            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                if (EmailNotAllowedException.Matches((int)response.StatusCode, body))
                    throw new EmailNotAllowedException(new Uri(url).Segments[^1]);

                throw new Exception(
                    $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}. {ShortBody(body)}");
            }

            try
            {
                return JObject.Parse(body);
            }
            catch
            {
                throw new Exception("Invalid JSON returned by the server.");
            }
        }

        private static void ValidateSession(AuthSession session)
        {
            if (session == null || string.IsNullOrWhiteSpace(session.SessionToken))
            {
                throw new InvalidOperationException("You must log in first.");
            }
        }

        private static string GetSessionToken(AuthSession session)
        {
            ValidateSession(session);
            return session.SessionToken!;
        }

        /// <summary>
        /// Throws unless "success" is exactly true, so a missing key counts as a rejection. The
        /// message is the server's "error" text, or a generic one when there is none.
        /// </summary>
        private static void EnsureSuccess(JObject json)
        {
            if (json["success"]?.Value<bool>() != true)
            {
                throw new Exception(json["error"]?.ToString() ?? "Request was rejected.");
            }
        }

        private static string ShortBody(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return "";

            // Example: a 300-char body is cut to its first 250 chars, and a blank body becomes "".
            return body.Length <= 250 ? body : body.Substring(0, 250);
        }

        /// <summary>
        /// Returns false without any request when there is no token. An HTTP failure or invalid
        /// JSON still throws rather than returning false.
        /// </summary>
        public async Task<bool> ValidateSessionAsync(AuthSession? session)
        {
            if (session == null || string.IsNullOrWhiteSpace(session.SessionToken))
                return false;

            var json = await PostJsonAsync(
                AuthBaseUrl + "check-session.php",
                new { device_id = session.DeviceId },
                session.SessionToken);

            // A reply without a "success" key counts as an invalid session.
            return json["success"] != null && json["success"]!.Value<bool>();
        }
    }
}

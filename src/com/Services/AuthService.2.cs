/*
 * Wraps the backend's one-time-password login and live-caption endpoints over a single static
 * HttpClient. Every call serializes an anonymous object to JSON and POSTs it. Auth calls go
 * through PostJsonAsync and live-caption calls through PostLiveCaptionJsonAsync, with the session
 * token attached as a Bearer header when there is one. A non-success HTTP status becomes an
 * exception, and a 403 carrying the email_not_allowed code becomes EmailNotAllowedException. Most
 * callers also require a JSON success flag of true via EnsureSuccess, and VerifyOtpAsync builds
 * the AuthSession that the live-caption calls later need.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MineTec.com.Models;
using MineTec.Localization;

namespace MineTec.com.Services
{
    // Thrown when the backend answers 403 with the "email_not_allowed" error code.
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
        /// Only a 403 whose body is a JSON object with a string error field equal to ErrorCode
        /// matches. A blank body, a non-object body or a numeric error value returns false, so the
        /// caller falls back to a generic exception.
        /// </summary>
        internal static bool Matches(int status, string body)
        {
            if (status != 403 || string.IsNullOrWhiteSpace(body)) return false;
            try
            {
                var json = JObject.Parse(body);
                return json["error"]?.Type == JTokenType.String &&
                       (string)json["error"] == ErrorCode;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
    public sealed class AuthService
    {
        /// <summary>
        /// Static and shared by every AuthService instance, so replacing it in UseHandlerForTests
        /// affects all of them. Each request gives up after 20 seconds.
        /// </summary>
        private static HttpClient Http =
            new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        internal static void UseHandlerForTests(HttpMessageHandler handler)
        {
            Http = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(20)
            };
        }
        
        private const string AuthBaseUrl = "https://www.captionhub.example/livecaption/auth/";
        private const string LiveCaptionBaseUrl = "https://www.captionhub.example/livecaption/";

        public async Task SendOtpAsync(string email, string deviceId)
        {
            var body = new { email, device_id = deviceId };

            var json = await PostJsonAsync(AuthBaseUrl + "send-otp.php", body);
            EnsureSuccess(json);
        }

      public async  Task<AuthSession> VerifyOtpAsync(string email, string otp, string deviceId)
        {
            var body = new
            {
                email,
                otp,
                device_id = deviceId
            };

            var json = await PostJsonAsync(AuthBaseUrl + "verify-otp.php", body);
            EnsureSuccess(json);

            var user = json["user"] as JObject;

            if (user is null)
                throw new Exception(
                    "Could not read the user object from the server response. " +
                    "Check Output > Debug in Visual Studio.");

            // user_id is preferred, and id is used only when user_id is missing or null. Both the
            // token and the user ID must be non-blank, or verification fails even though the
            // server reported success.
            var sessionToken = (string?)json["session_token"];
            var userId = (string?)user["user_id"] ?? (string?)user["id"];

            if (string.IsNullOrWhiteSpace(sessionToken))
                throw new Exception("The server response is missing session_token.");

            if (string.IsNullOrWhiteSpace(userId))
                throw new Exception("The server response is missing user_id.");

            var remaining = 0m;
            // A quota_minutes token that is present but JSON null still wins over
            // remaining_minutes. So {"quota_minutes": null, "remaining_minutes": 12} yields 0,
            // while a missing quota_minutes with remaining_minutes 12 yields 12.
            var quota = user["quota_minutes"] ?? user["remaining_minutes"];
            if (quota != null && quota.Type != JTokenType.Null)
                remaining = quota.Value<decimal>();

            return new AuthSession
            {
                SessionToken   = sessionToken,
                UserId         = userId,
                Email          = (string?)user["email"] ?? email,
                DeviceId       = deviceId,
                RemainingMinutes = remaining,
                SavedAtUtc     = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Calls the same endpoint as VerifyOtpAsync and builds the same AuthSession, but reports a
        /// missing token or user ID with one combined message.
        /// </summary>
        public  async Task<AuthSession> VerifyOtpAsync33(string email, string otp, string deviceId)
        {
            var body = new
            {
                email = email,
                otp = otp,
                device_id = deviceId
            };

            var json = await PostJsonAsync(AuthBaseUrl + "verify-otp.php", body);
            EnsureSuccess(json);

            var user = json["user"] as JObject;

            if (user is null)
            {
                throw new Exception("The server response is missing user details.");
            }

            var sessionToken = json["session_token"]?.ToString();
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
        /// Without a token nothing is sent. The response is parsed but not passed to EnsureSuccess,
        /// so a JSON success of false is ignored, while an HTTP error or a non-JSON body still
        /// throws.
        /// </summary>
        public async Task LogoutAsync(AuthSession session)
        {
            if (session is null || string.IsNullOrWhiteSpace(session.SessionToken))
                return;

            var body = new { device_id = session.DeviceId };

            await PostJsonAsync(
                AuthBaseUrl + "logout.php",
                body,
                session.SessionToken
            );
        }

        public async Task<JObject> StartLiveCaptionAsync(
            AuthSession session,
            string? mode = null,
            bool wantVoice = false)
        {
            ValidateSession(session);

            // mode and want_voice are sent only when a mode is given; otherwise the body carries
            // just the device ID. The full parsed response is returned for the caller to read.
            object body = mode is null
                ? new { device_id = session.DeviceId }
                : new { device_id = session.DeviceId, mode, want_voice = wantVoice };

            return await PostLiveCaptionJsonAsync("api.php", body, session.SessionToken);
        }

        public async Task<JObject> HeartbeatLiveCaptionAsync(
            AuthSession session,
            int liveCaptionSessionId)
        {
            // GetSessionToken validates first, so a missing session throws
            // InvalidOperationException before any request is made.
            return await PostLiveCaptionJsonAsync(
                "heartbeat.php",
                new { session_id = liveCaptionSessionId },
                GetSessionToken(session));
        }

        public async Task<JObject> StopLiveCaptionAsync(
            AuthSession session,
            int liveCaptionSessionId)
        {
            return await PostLiveCaptionJsonAsync(
                "stop.php",
                new { session_id = liveCaptionSessionId },
                GetSessionToken(session));
        }

        /// <summary>
        /// Unlike PostJsonAsync, this always sends the Bearer header, names the path in its error
        /// messages and applies EnsureSuccess itself before returning.
        /// </summary>
        private static async Task<JObject> PostLiveCaptionJsonAsync(
     string path,
     object body,
     string bearerToken)
        {
            var url = LiveCaptionBaseUrl + path;

            using var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", bearerToken);

            request.Content = new StringContent(
                JsonConvert.SerializeObject(body),
                Encoding.UTF8,
                "application/json");

            using var response = await Http.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                if (EmailNotAllowedException.Matches((int)response.StatusCode, content))
                    throw new EmailNotAllowedException(path);

                throw new Exception(
                    $"{path} failed (HTTP {(int)response.StatusCode}): {ShortBody(content)}");
            }

            JObject json;
            try
            {
                json = JObject.Parse(content);
            }
            catch
            {
                throw new Exception($"{path} returned invalid JSON.");
            }

            EnsureSuccess(json);
            return json;
        }

        /// <summary>
        /// The URL is absolute here and the token optional. Success-flag checks are left to the
        /// callers.
        /// </summary>
        private static async Task<JObject> PostJsonAsync(
            string url,
            object body,
            string? bearerToken = null)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Content = new StringContent(
                JsonConvert.SerializeObject(body),
                Encoding.UTF8,
                "application/json");

            if (!string.IsNullOrWhiteSpace(bearerToken))
            {
                request.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", bearerToken);
            }

            using var response = await Http.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                if (EmailNotAllowedException.Matches((int)response.StatusCode, content))
                    throw new EmailNotAllowedException(new Uri(url).Segments[^1]);

                throw new Exception(
                    $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}. {ShortBody(content)}");
            }

            try
            {
                return JObject.Parse(content);
            }
            catch
            {
                throw new Exception("Invalid JSON returned by the server.");
            }
        }

        private static void ValidateSession(AuthSession session)
        {
            if (session is null || string.IsNullOrWhiteSpace(session.SessionToken))
                throw new InvalidOperationException("You must log in first.");
        }

        private static string GetSessionToken(AuthSession session)
        {
            ValidateSession(session);
            return session.SessionToken;
        }

        private static void EnsureSuccess(JObject json)
        {
            // A missing success field counts as false, so the request is treated as rejected and
            // the server's error text, if any, becomes the message.
            var success = json["success"]?.Value<bool>() ?? false;

            if (!success)
                throw new Exception(json["error"]?.ToString() ?? "Request was rejected.");
        }

        private static string ShortBody(string body)
        {
            if (string.IsNullOrWhiteSpace(body)) return "";
            // Keeps error messages bounded: a 1,000-character HTML error page is cut to its first
            // 250 characters.
            return body.Length <= 250 ? body : body.Substring(0, 250);
        }
        /// <summary>
        /// Returns false without a network call when there is no token. Otherwise HTTP failures
        /// still throw through PostJsonAsync, and a true result needs a success field that converts
        /// to true.
        /// </summary>
        public async Task<bool> ValidateSessionAsync(AuthSession session)
        {
            if (session is null || string.IsNullOrWhiteSpace(session.SessionToken))
                return false;

            var json = await PostJsonAsync(
                AuthBaseUrl + "check-session.php",
                new { device_id = session.DeviceId },
                session.SessionToken);

            return json["success"] != null &&
                   json["success"].Value<bool>();
        }
    }
}

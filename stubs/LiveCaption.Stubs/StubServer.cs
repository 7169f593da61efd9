// Stand-in for the account server (sign-in by e-mail code, minutes, live-caption sessions, voices,
// meeting summary, update check, diagnostics) on the paths of shared/WIRE.md. It keeps its state in
// an AccountStore and computes every answer from the request; it sells nothing, so an account has
// only the minutes that code outside it has given.
using System.Text.Json.Nodes;

namespace LiveCaption.Stubs;

/// <summary>
/// Create maps each path onto a handler over the shared AccountStore. Handlers read the JSON body
/// leniently, so malformed JSON gives an empty object. They find the account through the bearer
/// token in Sessions and reply with JSON text and a status. api.php starts a LiveSession whose keys
/// the sockets accept. Heartbeat and stop accept only a session_id owned by the same account; stop
/// settles it through AccountStore.Settle. Summarize charges one minute, and sign-in codes go to
/// the log.
/// </summary>
public static class StubServer
{
    private const string Auth = "/livecaption/auth/", Api = "/livecaption/";
    private const string RecordUrl = "https://minetec.com/account/?tab=voice";

    /// <summary>The stock voices the stand-in offers: id, gender, accent, use case, style.</summary>
    private static readonly (string Id, string Gender, string Accent, string UseCase, string Style)[] Voices =
    {
        ("Adrian", "male", "American", "meetings", "calm"),
        ("Emma", "female", "British", "narration", "warm"),
        ("Kenji", "male", "Japanese", "meetings", "clear"),
        ("Priya", "female", "Indian", "support", "friendly"),
        ("Noah", "neutral", "American", "announcements", "bright"),
    };

    public static WebApplication Create(string[] args, AccountStore store)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        app.UseWebSockets();

        app.MapPost(Auth + "send-otp.php", async (HttpContext ctx) =>
        {
            var body = await Body(ctx);
            var email = Text(body, "email").Trim();
            if (!email.Contains('@')) return Reply(400, new() { ["success"] = false, ["error"] = "invalid_email" });
            if (store.BlockedDomains.Contains(email[(email.LastIndexOf('@') + 1)..]))
                return Reply(403, new() { ["success"] = false, ["error"] = "email_not_allowed" });
            var code = Random.Shared.Next(0, 1_000_000).ToString("D6");
            store.Codes[email] = code;
            app.Logger.LogInformation("Sign-in code for {Email}: {Code}", email, code);
            return Reply(200, new() { ["success"] = true });
        });

        app.MapPost(Auth + "verify-otp.php", async (HttpContext ctx) =>
        {
            var body = await Body(ctx);
            var email = Text(body, "email").Trim();
            if (!store.Codes.TryGetValue(email, out var code) || code != Text(body, "otp").Trim())
                return Reply(200, new() { ["success"] = false, ["error"] = "Invalid or expired code." });
            store.Codes.TryRemove(email, out _);
            var account = store.AccountFor(email);
            var token = AccountStore.NewSecret();
            store.Sessions[token] = account;
            return Reply(200, new()
            {
                ["success"] = true, ["session_token"] = token,
                ["user"] = new JsonObject { ["user_id"] = account.UserId, ["email"] = account.Email, ["quota_minutes"] = account.Minutes },
            });
        });

        app.MapPost(Auth + "check-session.php", (HttpContext ctx) =>
            Reply(200, new() { ["success"] = Session(ctx, store) is not null }));

        app.MapPost(Auth + "logout.php", (HttpContext ctx) =>
        {
            store.Sessions.TryRemove(Bearer(ctx) ?? "", out _);
            return Reply(200, new() { ["success"] = true });
        });

        app.MapPost(Api + "api.php", async (HttpContext ctx) =>
        {
            if (Session(ctx, store) is not { } account) return Unauthorized();
            var body = await Body(ctx);
            var mode = Text(body, "mode");
            if (mode is not ("listen" or "speak")) return Reply(400, new() { ["success"] = false, ["error"] = "invalid_mode" });
            if (account.Minutes <= 0) return Reply(402, new() { ["success"] = false, ["error"] = "insufficient_minutes" });
            bool voice = body["tts"]?.GetValue<bool>() == true;
            var live = store.StartLive(account, voice);
            var answer = new JsonObject
            {
                ["success"] = true, ["session_id"] = live.Id, ["api_key"] = live.SpeechKey,
                ["remaining_minutes"] = Math.Round(account.Minutes, 2), ["low_minutes_warning"] = 10, ["stt_model"] = "stt-rt-v6",
            };
            if (voice)
            {
                answer["tts_api_key"] = live.VoiceKey;
                answer["tts_model"] = "tts-rt-v2";
                var asked = Text(body, "tts_voice");
                if (asked == "my-voice") answer["tts_voice_error"] = "Your own voice is not recorded yet.";
                else if (Voices.Any(v => v.Id == asked)) answer["tts_voice"] = asked;
                else if (asked.Length > 0) answer["tts_voice_error"] = "The voice " + asked + " is not offered.";
            }
            return Reply(200, answer);
        });

        app.MapPost(Api + "heartbeat.php", async (HttpContext ctx) =>
        {
            if (Live(Session(ctx, store), await Body(ctx), store) is not { } live) return Unauthorized();
            // The settled balance; the session's running time is charged only at stop.php.
            var remaining = Math.Round(live.Account.Minutes, 2);
            bool left = !live.Stopped && live.Account.Minutes - AccountStore.Running(live) > 0;
            return Reply(200, new()
            {
                ["success"] = left, ["remaining_minutes"] = remaining, ["error"] = left ? null : "insufficient_minutes",
            });
        });

        app.MapPost(Api + "stop.php", async (HttpContext ctx) =>
        {
            if (Live(Session(ctx, store), await Body(ctx), store) is not { } live) return Unauthorized();
            return Reply(200, new() { ["success"] = true, ["remaining_minutes"] = store.Settle(live) });
        });

        app.MapGet(Api + "voices.php", (HttpContext ctx) =>
        {
            if (Session(ctx, store) is null) return Unauthorized();
            var voices = new JsonArray(Voices.Select(v => (JsonNode)new JsonObject
            {
                ["id"] = v.Id, ["gender"] = v.Gender, ["accent"] = v.Accent,
                ["use_case"] = new JsonArray(v.UseCase), ["style"] = new JsonArray(v.Style),
            }).ToArray());
            return Reply(200, new()
            {
                ["success"] = true, ["voices"] = voices,
                ["my_voice"] = new JsonObject { ["available"] = false, ["use_in_app"] = false, ["record_url"] = RecordUrl },
            });
        });

        app.MapPost(Api + "summarize.php", async (HttpContext ctx) =>
        {
            if (Session(ctx, store) is not { } account) return Unauthorized();
            var transcript = Text(await Body(ctx), "transcript");
            if (transcript.Length > 200_000) return Reply(413, new() { ["success"] = false, ["error"] = "too_long" });
            if (account.Minutes < 1) return Reply(402, new() { ["success"] = false, ["error"] = "insufficient_minutes" });
            var lines = transcript.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(l => !l.StartsWith('→')).ToArray();
            lock (account) account.Minutes -= 1;
            return Reply(200, new()
            {
                ["success"] = true, ["remaining_minutes"] = Math.Round(account.Minutes, 2),
                ["summary"] = $"{lines.Length} lines. Opening: {lines.FirstOrDefault() ?? ""}",
            });
        });

        app.MapGet(Api + "app-version.php", () => Reply(200, new()
        {
            ["success"] = true, ["latest_version"] = store.LatestVersion,
            ["download_url"] = "https://minetec.com/download/", ["notes"] = "", ["mandatory"] = false,
        }));

        app.MapPost(Api + "diagnostic-log.php", async (HttpContext ctx) =>
        {
            if (Session(ctx, store) is null) return Unauthorized();
            var events = (await Body(ctx))["events"] as JsonArray ?? new JsonArray();
            foreach (var e in events) store.Diagnostics.Enqueue(e?.ToJsonString() ?? "");
            return Reply(200, new() { ["success"] = true, ["accepted"] = events.Count });
        });

        app.Map("/transcribe-websocket", ctx => SpeechSockets.RecognizeAsync(ctx, store));
        app.Map("/tts-websocket", ctx => SpeechSockets.SynthesizeAsync(ctx, store));
        return app;
    }

    private static IResult Reply(int status, JsonObject body) =>
        Results.Text(body.ToJsonString(), "application/json", statusCode: status);

    private static IResult Unauthorized() => Reply(401, new() { ["success"] = false, ["error"] = "invalid_session" });

    private static async Task<JsonObject> Body(HttpContext ctx)
    {
        try { return await System.Text.Json.JsonSerializer.DeserializeAsync<JsonObject>(ctx.Request.Body) ?? new(); }
        catch (System.Text.Json.JsonException) { return new(); }
    }

    private static string Text(JsonObject body, string name) =>
        body[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : "";

    internal static string? Bearer(HttpContext ctx)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..].Trim() : null;
    }

    private static Account? Session(HttpContext ctx, AccountStore store) =>
        store.Sessions.TryGetValue(Bearer(ctx) ?? "", out var account) ? account : null;

    private static LiveSession? Live(Account? account, JsonObject body, AccountStore store) =>
        account is not null && body["session_id"] is JsonValue id && id.TryGetValue<int>(out var n)
        && store.LiveSessions.TryGetValue(n, out var live) && live.Account == account ? live : null;
}

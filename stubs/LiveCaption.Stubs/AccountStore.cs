// Stand-in state of the account server, kept in memory: sign-in codes per address, accounts with
// their minutes, sessions, live-caption sessions with their temporary keys, and received
// diagnostics. A new account has no minutes: the stand-in sells none.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace LiveCaption.Stubs;

public sealed class Account
{
    public required string UserId { get; init; }
    public required string Email { get; init; }
    public decimal Minutes { get; set; }
}

public sealed class LiveSession
{
    public required int Id { get; init; }
    public required Account Account { get; init; }
    public required string SpeechKey { get; init; }
    public string? VoiceKey { get; init; }
    public DateTime StartedUtc { get; init; }
    public bool Stopped { get; set; }
}

public sealed class AccountStore
{
    public ConcurrentDictionary<string, string> Codes { get; } = new(StringComparer.OrdinalIgnoreCase);
    public ConcurrentDictionary<string, Account> Accounts { get; } = new(StringComparer.OrdinalIgnoreCase);
    public ConcurrentDictionary<string, Account> Sessions { get; } = new();
    public ConcurrentDictionary<int, LiveSession> LiveSessions { get; } = new();
    public ConcurrentQueue<string> Diagnostics { get; } = new();
    /// <summary>Domains whose addresses may not sign in.</summary>
    public HashSet<string> BlockedDomains { get; } = new(StringComparer.OrdinalIgnoreCase) { "mailinator.com" };
    public string LatestVersion { get; set; } = "1.0.0";
    private int _nextUser, _nextLive;

    public static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public Account AccountFor(string email) => Accounts.GetOrAdd(email, e => new Account
    {
        UserId = Interlocked.Increment(ref _nextUser).ToString(), Email = e,
    });

    public LiveSession StartLive(Account account, bool voice)
    {
        var live = new LiveSession
        {
            Id = Interlocked.Increment(ref _nextLive), Account = account, SpeechKey = NewSecret(),
            VoiceKey = voice ? NewSecret() : null, StartedUtc = DateTime.UtcNow,
        };
        LiveSessions[live.Id] = live;
        return live;
    }

    /// <summary>Minutes the session has run so far, not yet charged.</summary>
    public static decimal Running(LiveSession live) => (decimal)(DateTime.UtcNow - live.StartedUtc).TotalMinutes;

    /// <summary>Charges the session's whole time from the account once, never below zero, and ends it.</summary>
    public decimal Settle(LiveSession live)
    {
        lock (live.Account)
        {
            if (!live.Stopped) live.Account.Minutes = Math.Max(0, live.Account.Minutes - Running(live));
            live.Stopped = true;
            return Math.Round(live.Account.Minutes, 2);
        }
    }

    public LiveSession? LiveByKey(string? key, bool voice) => key is null ? null : LiveSessions.Values
        .FirstOrDefault(l => !l.Stopped && (voice ? l.VoiceKey : l.SpeechKey) == key);
}

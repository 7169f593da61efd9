/*
 * Keeps the built-in voice names and a per-user JSON cache of the server's voice response.
 * Sanitize is the single filter. LoadCache runs it on whatever it reads from disk, so entries with
 * malformed, reserved or repeated ids never reach callers. The cache file stores the user id it
 * was saved for and a UTC timestamp. On load, the timestamp is returned so it can be compared with
 * RefreshInterval; a user mismatch strips the personal voice and does not count as a fetch.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace MineTec.com.Services;

/// <summary>Catálogo de voces + caché local (TTL 24 h).</summary>
public static class VoiceCatalog
{
    /// <summary>TTL de la caché.</summary>
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromHours(24);

    /// <summary>
    /// Reserved id for the account's own recorded voice; Sanitize drops any catalog entry that uses
    /// it.
    /// </summary>
    public const string MyVoiceId = "my-voice";
    /// <summary>Página por defecto para grabar la voz propia.</summary>
    public const string DefaultRecordUrl = "https://minetec.com/account/?tab=voice";

    // Lista built-in de voces.
    public static readonly System.Collections.Generic.IReadOnlyList<string> BuiltInVoices =
        new[]
        {
            "Adrian", "Daniel", "Noah", "Jack", "Owen", "Kenji", "Rafael", "Mateo",
            "Oliver", "Arthur", "Cooper", "Mason", "Arjun", "Rohan", "Maya", "Nina",
            "Emma", "Claire", "Grace", "Mina", "Lucia", "Sofia", "Isla", "Victoria",
            "Ruby", "Elise", "Priya", "Meera",
        };

    // Aliases con charset conocido.
    private static readonly Regex ValidId = new(
        @"^[A-Za-z0-9][A-Za-z0-9_.-]{0,63}$", RegexOptions.CultureInvariant);

    /// <summary>
    /// An id must be 1 to 64 characters, start with a letter or digit, and use only letters,
    /// digits, underscore, dot and hyphen; null fails. Example: "_x" fails, "Emma.v2" passes.
    /// </summary>
    public static bool IsValidId(string? id) => id is not null && ValidId.IsMatch(id);

    /// <summary>"Record your voice" solo abre https; si no, el default.</summary>
    public static string SafeRecordUrl(string? url)
    {
        // Accepts only absolute https addresses whose host is the site's domain or one of its
        // subdomains; anything else, including null or a relative path, yields DefaultRecordUrl.
        return Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && uri.Scheme == Uri.UriSchemeHttps
            && (uri.Host == "minetec.com" || uri.Host.EndsWith(".minetec.com", StringComparison.OrdinalIgnoreCase))
            ? uri.AbsoluteUri
            : DefaultRecordUrl;
    }

    /// <summary>Un alias inválido o duplicado se DESCARTA de la lista, NUNCA provoca
    /// error; después del filtrado no hay duplicados.</summary>
    public static VoicesResponse Sanitize(VoicesResponse response)
    {
        // Ordinal comparison, so "Emma" and "emma" count as distinct. seen.Add runs last in the
        // filter, so only entries that passed the other checks are recorded and the first
        // occurrence wins. Example: ids "Emma", "Emma", "my-voice", "_x" leave a single "Emma".
        var seen = new System.Collections.Generic.HashSet<string>(StringComparer.Ordinal);
        // A null Voices list becomes empty. Null UseCase and Style are replaced with empty
        // instances, so readers of the result need no null checks on them.
        response.Voices = (response.Voices ?? new System.Collections.Generic.List<VoiceInfo>())
            .Where(v => v is not null && IsValidId(v.Id) && v.Id != MyVoiceId && seen.Add(v.Id))
            .Select(v => { v.UseCase ??= new(); v.Style ??= new(); return v; })
            .ToList();
        // The same object passed in is mutated and returned.
        return response;
    }

    /// <summary>Ruta de la caché.</summary>
    internal static string CachePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "MineTec", "voices.json");

    public sealed record Cached(VoicesResponse Response, DateTime FetchedAtUtc);

    private sealed class CacheFile
    {
        [JsonProperty("fetched_at_utc")] public DateTime FetchedAtUtc { get; set; }
        [JsonProperty("user_id")] public string? UserId { get; set; }
        [JsonProperty("response")] public VoicesResponse? Response { get; set; }
    }

    /// <summary>
    /// Returns null when the file or its response is missing, or on any read or parse failure.
    /// </summary>
    public static Cached? LoadCache(string? userId)
    {
        try
        {
            if (!File.Exists(CachePath)) return null;
            var file = JsonConvert.DeserializeObject<CacheFile>(File.ReadAllText(CachePath));
            if (file?.Response == null) return null;
            var response = Sanitize(file.Response);
            // A cache saved for a different user, including null versus non-null, keeps the shared
            // voices but drops the personal voice, and leaves this user's first refresh due.
            if (file.UserId != userId) response.MyVoice = null;
            return new Cached(response, file.UserId == userId ? file.FetchedAtUtc : DateTime.MinValue);
        }
        catch { return null; }
    }

    public static void SaveCache(VoicesResponse response, string? userId)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CachePath)!);
            // The stored timestamp is the save time. Any I/O or serialization failure is
            // swallowed.
            File.WriteAllText(CachePath, JsonConvert.SerializeObject(new CacheFile
            {
                FetchedAtUtc = DateTime.UtcNow, UserId = userId, Response = response
            }, Formatting.Indented));
        }
        catch { /* caché best-effort */ }
    }
}

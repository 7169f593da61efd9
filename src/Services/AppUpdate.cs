/*
 * A newer version of the program that app-version.php offers. Parse reads the answer and gives an
 * update only for a version newer than the running one; IsTrusted keeps the download address on
 * the program's own site, as VoiceCatalog.SafeRecordUrl does for the record page.
 */
using Newtonsoft.Json.Linq;

namespace MineTec.Services;

public sealed record AppUpdate(Version Latest, string Notes, bool Mandatory, Uri DownloadUrl)
{
    /// <summary>The running program's version, with three components.</summary>
    public static Version Current { get; } = Three(typeof(AppUpdate).Assembly.GetName().Version ?? new Version(1, 0, 0));

    /// <summary>Reads {latest_version, download_url, notes?, mandatory?}; null when the answer
    /// names no valid newer version or no absolute download address.</summary>
    public static AppUpdate? Parse(JObject json, Version current)
    {
        if (!Version.TryParse(json["latest_version"]?.ToString(), out var latest)
            || Three(latest) <= Three(current)
            || !Uri.TryCreate(json["download_url"]?.ToString(), UriKind.Absolute, out var url))
            return null;
        return new AppUpdate(Three(latest), json["notes"]?.Type == JTokenType.String ? json["notes"]!.Value<string>()!.Trim() : "",
            json["mandatory"]?.Type == JTokenType.Boolean && json["mandatory"]!.Value<bool>(), url);
    }

    public static bool IsTrusted(Uri url) =>
        url.IsAbsoluteUri && url.Scheme == Uri.UriSchemeHttps
        && (url.Host == "minetec.com" || url.Host.EndsWith(".minetec.com", StringComparison.OrdinalIgnoreCase));

    /// <summary>Versions compare and show as major.minor.build.</summary>
    private static Version Three(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0));
}

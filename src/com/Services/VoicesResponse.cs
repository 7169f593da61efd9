/*
 * The answer of voices.php as AuthService.GetVoicesAsync parses it: the stock voices the account
 * may pick and, when the account has one, its own recorded voice. VoiceCatalog.Sanitize filters
 * the list and caches it per account.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MineTec.com.Services;

public sealed class VoicesResponse
{
    [JsonProperty("success")] public bool Success { get; set; }
    [JsonProperty("voices")] public List<VoiceInfo> Voices { get; set; } = new();
    /// <summary>The account's own voice, or null when the server names none.</summary>
    [JsonProperty("my_voice")] public MyVoiceInfo? MyVoice { get; set; }
}

/// <summary>One stock voice; gender is "male", "female" or "neutral", accent the shown text.</summary>
public sealed class VoiceInfo
{
    [JsonProperty("id")] public string Id { get; set; } = "";
    [JsonProperty("gender")] public string? Gender { get; set; }
    [JsonProperty("accent")] public string? Accent { get; set; }
    /// <summary>What the voice suits ("meetings", "narration"…); searched by the picker.</summary>
    [JsonProperty("use_case")] public List<string>? UseCase { get; set; }
    /// <summary>How the voice sounds ("warm", "calm"…); searched by the picker.</summary>
    [JsonProperty("style")] public List<string>? Style { get; set; }
}

/// <summary>The account's own voice: whether it is recorded and enabled for the app, and where
/// it is recorded.</summary>
public sealed class MyVoiceInfo
{
    [JsonProperty("available")] public bool Available { get; set; }
    [JsonProperty("use_in_app")] public bool UseInApp { get; set; }
    [JsonProperty("record_url")] public string? RecordUrl { get; set; }
}

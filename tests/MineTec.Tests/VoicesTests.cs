/*
 * Tests the voice catalog: fetched per account, cached in a file under the user id, cleaned by
 * Sanitize, and filtered by VoiceOption in the picker.
 */
using MineTec.com.Services;
using MineTec.ViewModels;
using Xunit;

namespace MineTec.Tests;

public class VoicesTests
{
    [Fact]
    public async Task Voices_FetchedCachedPerAccount_AndFilteredInPicker()
    {
        var session = await Stub.SignInAsync("voices@example.com");
        var catalog = await new AuthService().GetVoicesAsync(session);
        Assert.True(catalog.Success);
        // A new account has no recorded voice of its own.
        Assert.False(catalog.MyVoice!.Available);

        VoiceCatalog.SaveCache(catalog, session.UserId);
        var own = VoiceCatalog.LoadCache(session.UserId)!;
        Assert.NotNull(own.Response.MyVoice);
        Assert.True(DateTime.UtcNow - own.FetchedAtUtc < VoiceCatalog.RefreshInterval);   // throttles the refresh
        // Another user's cache keeps the stock voices but not the own voice, and is dated so that
        // a refresh is due.
        var otherCache = VoiceCatalog.LoadCache("someone-else")!;
        var other = otherCache.Response;
        Assert.Null(other.MyVoice);
        Assert.True(DateTime.UtcNow - otherCache.FetchedAtUtc >= VoiceCatalog.RefreshInterval);   // refresh due
        Assert.Equal(catalog.Voices.Select(v => v.Id), other.Voices.Select(v => v.Id));

        // The account's own voice comes first, then the stock voices.
        var options = new[] { VoiceOption.Mine(catalog.MyVoice!) }.Concat(catalog.Voices.Select(VoiceOption.Stock)).ToList();
        // Matches takes search text, gender and accent; the search ignores case, so "WARM" finds
        // Emma.
        Assert.Equal(new[] { "Emma" }, options.Where(o => o.Matches("WARM", "", "")).Select(o => o.Id));
        Assert.Equal(new[] { "Adrian", "Kenji" }, options.Where(o => o.Matches("", "male", "")).Select(o => o.Id));
        Assert.Equal(new[] { "Noah" }, options.Where(o => o.Matches("", "", "American") && o.Gender == "neutral").Select(o => o.Id));
        Assert.False(options[0].IsAvailable);
        // An own voice that isn't available yet points to the default recording page.
        Assert.Equal(VoiceCatalog.DefaultRecordUrl, options[0].RecordUrl);
    }

    [Fact]
    public async Task Voices_ExpiredSession_IsReported()
    {
        await Assert.ThrowsAsync<SessionExpiredException>(() =>
            new AuthService().GetVoicesAsync(new() { SessionToken = "expired", DeviceId = "device-1" }));
    }

    [Fact]
    public void Sanitize_DropsMalformedReservedAndRepeatedIds()
    {
        // The repeated "Emma", the reserved "my-voice", the id starting with an underscore and the
        // null entry are removed, leaving one voice with UseCase filled in.
        var response = VoiceCatalog.Sanitize(new VoicesResponse
        {
            Voices = new() { new() { Id = "Emma" }, new() { Id = "Emma" }, new() { Id = "my-voice" }, new() { Id = "_x" }, null! },
        });
        var voice = Assert.Single(response.Voices);
        Assert.NotNull(voice.UseCase);
        // A record URL with an untrusted host is replaced with the default account page.
        Assert.Equal("https://minetec.com/account/?tab=voice", VoiceCatalog.SafeRecordUrl("https://minetec.com.evil.example/"));
    }
}

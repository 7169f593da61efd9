/*
 * Tests update checks: a newer server version is offered with a download URL that passes
 * IsTrusted, while the same, older or unparsable versions give null. IsTrusted needs https and the
 * exact host.
 */
using MineTec.com.Services;
using MineTec.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MineTec.Tests;

public class UpdateTests
{
    [Fact]
    public async Task UpdateCheck_OffersOnlyNewerVersion()
    {
        Stub.Store.LatestVersion = "9.1";
        var update = await new AuthService().CheckForUpdateAsync();
        // "9.1" is parsed into a three-part version.
        Assert.Equal(new Version(9, 1, 0), update!.Latest);
        Assert.True(AppUpdate.IsTrusted(update.DownloadUrl));

        Stub.Store.LatestVersion = AppUpdate.Current.ToString();
        Assert.Null(await new AuthService().CheckForUpdateAsync());
        // Puts the server's version back for tests that follow.
        Stub.Store.LatestVersion = "1.0.0";
    }

    [Fact]
    public void Update_OlderOrUnparsedVersion_AndForeignAddress_AreNotOffered()
    {
        var current = new Version(2, 3, 0);
        Assert.Null(AppUpdate.Parse(JObject.Parse("""{"latest_version":"2.2.9","download_url":"https://minetec.com/d"}"""), current));
        Assert.Null(AppUpdate.Parse(JObject.Parse("""{"latest_version":"soon","download_url":"https://minetec.com/d"}"""), current));
        // Only a newer version is offered, and the mandatory flag is carried through.
        Assert.True(AppUpdate.Parse(JObject.Parse("""{"latest_version":"2.4","download_url":"https://minetec.com/d","mandatory":true}"""), current)!.Mandatory);
        Assert.False(AppUpdate.IsTrusted(new Uri("http://minetec.com/d")));
        // A host that merely begins with the trusted name is refused.
        Assert.False(AppUpdate.IsTrusted(new Uri("https://minetec.com.evil.example/d")));
    }
}

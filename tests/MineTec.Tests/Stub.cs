// Hosts the stand-in servers on a loopback port for the whole test run and points the program's
// classes at them; the tests share it one at a time.
using System.Net.Http;
using LiveCaption.Stubs;
using MineTec.com.Models;
using MineTec.com.Services;
using MineTec.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MineTec.Tests;

internal static class Stub
{
    public static readonly AccountStore Store = new();
    public static readonly Uri Address;

    static Stub() => Address = Start();

    /// <summary>Starts the stand-in as the test assembly loads, before any test calls the program.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Load() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Stub).TypeHandle);

    public static string Url(string path) => new Uri(Address, path).AbsoluteUri;

    private static Uri Start()
    {
        var app = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0" }, Store);
        app.StartAsync().GetAwaiter().GetResult();
        var address = new Uri(app.Urls.First());
        AuthService.UseHandlerForTests(new ToStub(address));
        SonioxSttService.Endpoint = new Uri($"ws://{address.Authority}/transcribe-websocket");
        VoiceCatalog.CachePath = Path.Combine(Path.GetTempPath(), "minetec-tests-" + Guid.NewGuid().ToString("N"), "voices.json");
        return address;
    }

    /// <summary>Signs in through the program's own calls, reading the e-mailed code from the stand-in.</summary>
    public static async Task<AuthSession> SignInAsync(string email, decimal minutes = 0)
    {
        var auth = new AuthService();
        await auth.SendOtpAsync(email, "device-1");
        var session = await auth.VerifyOtpAsync(email, Store.Codes[email], "device-1");
        Store.Accounts[email].Minutes = minutes;   // the tests' own grant; the stand-in sells none
        return session;
    }

    /// <summary>Sends the program's requests for its named hosts to the stand-in.</summary>
    private sealed class ToStub(Uri stub) : DelegatingHandler(new SocketsHttpHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            request.RequestUri = new UriBuilder(request.RequestUri!) { Scheme = "http", Host = stub.Host, Port = stub.Port }.Uri;
            return base.SendAsync(request, token);
        }
    }
}

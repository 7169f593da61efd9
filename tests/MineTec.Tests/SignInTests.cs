/*
 * Tests sign-in by e-mailed one-time code. The code is read from the server's store, exchanged for
 * a session that stays valid until logout, and refused addresses, wrong codes and forged tokens
 * give no session.
 */
using MineTec.com.Services;
using Xunit;

namespace MineTec.Tests;

public class SignInTests
{
    [Fact]
    public async Task SignIn_WithEmailedCode_KeepsSessionUntilLogout()
    {
        var auth = new AuthService();
        await auth.SendOtpAsync("ana@example.com", "device-1");
        var session = await auth.VerifyOtpAsync("ana@example.com", Stub.Store.Codes["ana@example.com"], "device-1");

        Assert.Equal("ana@example.com", session.Email);
        // A new account starts with no minutes.
        Assert.Equal(0m, session.RemainingMinutes);
        Assert.True(await auth.ValidateSessionAsync(session));
        await auth.LogoutAsync(session);
        Assert.False(await auth.ValidateSessionAsync(session));
    }

    [Fact]
    public async Task SignIn_RefusedAddressAndWrongCode_GiveNoSession()
    {
        var auth = new AuthService();
        // A refused address throws EmailNotAllowedException naming the endpoint that refused it.
        var refused = await Assert.ThrowsAsync<EmailNotAllowedException>(() => auth.SendOtpAsync("x@mailinator.com", "device-1"));
        Assert.Equal("send-otp.php", refused.Endpoint);

        await auth.SendOtpAsync("bo@example.com", "device-1");
        // Picks a code that surely differs from the one that was sent.
        var wrong = Stub.Store.Codes["bo@example.com"] == "000000" ? "111111" : "000000";
        var error = await Assert.ThrowsAsync<Exception>(() => auth.VerifyOtpAsync("bo@example.com", wrong, "device-1"));
        Assert.Equal("Invalid or expired code.", error.Message);
        Assert.False(await auth.ValidateSessionAsync(new() { SessionToken = "forged", DeviceId = "device-1" }));
    }
}

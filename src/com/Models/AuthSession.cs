/*
 * Holds a signed-in account's session data: token, user and device ids, email, remaining minutes
 * and save time.
 */
using System;

namespace MineTec.com.Models;

public sealed class AuthSession
{
    public string? SessionToken { get; set; }
    public string? UserId { get; set; }
    public string? Email { get; set; }
    public string? DeviceId { get; set; }
    public decimal RemainingMinutes { get; set; }
    public DateTime SavedAtUtc { get; set; }
}

/*
 * Defines the fixed set of push-to-talk keys and the Win32 calls used to poll them, register
 * global hot keys and make overlay windows click-through. PushToTalkKey.Find maps a stored Id back
 * to a listed key, and NativeInput.IsKeyDown polls that key's VirtualKey. RegisterHotKey and
 * UnregisterHotKey pair on the same window handle and id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MineTec.Services;

/// <summary>
/// One key the user can hold to talk, in the spirit of pressing a radio button.
///
/// <para>The list is deliberate: these are keys that exist on any keyboard and that a
/// meeting app will not be listening for, because they mean nothing there.</para>
/// </summary>
public sealed record PushToTalkKey(string Id, int VirtualKey, string Name)
{
    /// <summary>
    /// The first entry is also Default, so reordering this list changes the fallback key.
    /// </summary>
    public static IReadOnlyList<PushToTalkKey> All { get; } = new[]
    {
        new PushToTalkKey("RightCtrl", 0xA3, "Right Ctrl"),
        new PushToTalkKey("RightAlt", 0xA5, "Right Alt"),
        new PushToTalkKey("F8", 0x77, "F8"),
        new PushToTalkKey("F9", 0x78, "F9"),
        new PushToTalkKey("ScrollLock", 0x91, "Scroll Lock"),
    };

    public static PushToTalkKey Default => All[0];

    /// <summary>
    /// An unknown id falls back to Default instead of failing, so a stale stored setting still
    /// yields a usable key.
    /// </summary>
    public static PushToTalkKey Find(string id)
        => All.FirstOrDefault(k => k.Id == id) ?? Default;

    public override string ToString() => Name;
}

public static class NativeInput
{
    /// <summary>
    /// GetAsyncKeyState sets the high bit of its result while the key is down; IsKeyDown tests only
    /// that bit and ignores the pressed-since-last-call bit.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    /// <summary>Whether a key is currently held down, not how many times it was pressed.</summary>
    public static bool IsKeyDown(int virtualKey) => (GetAsyncKeyState(virtualKey) & 0x8000) != 0;

    /// <summary>Global hot key, delivered to a window's message loop as WM_HOTKEY.</summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool RegisterHotKey(nint hWnd, int id, uint modifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool UnregisterHotKey(nint hWnd, int id);

    /// <summary>
    /// Message id a window receives when a registered hot key fires; the modifier flags below are
    /// OR-ed together for RegisterHotKey.
    /// </summary>
    public const int WmHotKey = 0x0312;
    public const uint ModAlt = 0x0001;
    public const uint ModControl = 0x0002;
    public const uint ModNoRepeat = 0x4000;

    /// <summary>
    /// Index passed to Get/SetWindowLongPtr to read or write the extended window style.
    /// </summary>
    private const int GwlExStyle = -20;
    private const int WsExTransparent = 0x20;
    private const int WsExLayered = 0x00080000;

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern nint GetWindowLongPtr(nint hWnd, int index);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern nint SetWindowLongPtr(nint hWnd, int index, nint value);

    /// <summary>
    /// Makes a window let clicks through to whatever is behind it. During a call the user
    /// has to reach the app's own window, and the overlay must never be the window that
    /// collects a click meant for the meeting app.
    /// </summary>
    public static void SetClickThrough(nint hwnd, bool on)
    {
        // A zero handle is ignored, so no window style is read or written.
        if (hwnd == 0) return;

        var value = GetWindowLongPtr(hwnd, GwlExStyle).ToInt64();
        // Turning on adds both the transparent and layered styles; turning off clears only the
        // transparent bit and leaves layered set.
        value = on ? value | WsExTransparent | WsExLayered : value & ~WsExTransparent;
        SetWindowLongPtr(hwnd, GwlExStyle, new nint(value));
    }
}

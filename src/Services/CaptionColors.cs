/*
 * Parses, formats and adjusts the alpha of WPF colors held as #AARRGGBB strings, and offers preset
 * caption backgrounds.
 */
using System.Globalization;
using System.Windows.Media;

namespace MineTec.Services;

public static class CaptionColors
{
    /// <summary>
    /// Null or whitespace, a non-Color result or a FormatException yields false; other exception
    /// types propagate.
    /// </summary>
    public static bool TryParse(string? text, out Color color)
    {
        color = default;
        if (string.IsNullOrWhiteSpace(text)) return false;
        try
        {
            if (ColorConverter.ConvertFromString(text.Trim()) is Color parsed)
            { color = parsed; return true; }
            return false;
        }
        catch (FormatException) { return false; }
    }

    public static string ToHex(Color color) =>
        string.Create(CultureInfo.InvariantCulture,
            $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}");

    /// <summary>
    /// Maps alpha to a whole percent, for example A=204 gives 204*100/255 = 80; text that cannot be
    /// parsed counts as 100.
    /// </summary>
    public static double OpacityPercent(string? text) =>
        TryParse(text, out var color) ? Math.Round(color.A * 100 / 255.0, MidpointRounding.AwayFromZero) : 100;

    public static string? WithOpacity(string? text, double percent)
    {
        if (!TryParse(text, out var color)) return null;
        // The percent is clamped to 0–100, so 80 gives 204 and 50 gives 127.5, which rounds away
        // from zero to 128.
        color.A = (byte)Math.Round(Math.Clamp(percent, 0, 100) * 255 / 100.0,
            MidpointRounding.AwayFromZero);
        return ToHex(color);
    }

    public static string FromRgbKeepingOpacity(byte r, byte g, byte b, string? current)
    {
        // Falls back to alpha 204 (80%) when the current text does not parse.
        var alpha = TryParse(current, out var old) ? old.A : (byte)204;
        return ToHex(Color.FromArgb(alpha, r, g, b));
    }

    public static IReadOnlyList<string> BackgroundPresets { get; } =
    [
        "#FF000000", "#CC000000", "#99000000", "#80000000", "#55000000",
        "#CC0F172A", "#CC1E293B", "#CC1E3A8A", "#CC312E81", "#CC4C1D95",
        "#CC831843", "#CC7F1D1D", "#CC78350F", "#CC14532D", "#CC134E4A",
        "#CCFFFFFF", "#99FFFFFF", "#55FFFFFF", "#550000FF", "#5500FF00"
    ];
}

/*
 * Builds per-language lookup tables of UI strings from one array of rows, where each row holds a
 * key followed by its text in each language. Build turns the English and Vietnamese columns into
 * one ordinal-keyed dictionary per language code. It then adds the dictionary produced by each
 * Translations factory under that language's code. The rows are also exposed unchanged through
 * AllRows.
 */
using System;
using System.Collections.Generic;

namespace MineTec.Localization;

/// <summary>
/// UI strings for the built-in languages.
/// Columns: [0]=key, [1]=en, [2]=vi.
/// Other languages are supplied through <see cref="Translations"/>.
/// </summary>
internal static partial class Strings
{
    /// <summary>
    /// Each factory is invoked every time Build runs, so a fresh dictionary is produced per call;
    /// the Filipino entry yields an empty table, so that language has no keys.
    /// </summary>
    private static readonly (UiLanguage Language, Func<Dictionary<string, string>> Build)[] Translations =
    [
        (UiLanguage.Filipino, () => new Dictionary<string, string>()),
    ];

    // ----------------------------------------------------------------
    // One row = one string.
    // ----------------------------------------------------------------
    private static readonly string[][] Rows =
    [
        // [key, en, vi, fil]
        ["AppName", "MineTec.com", "MineTec.com", ""],
        ["Tagline", "Advanced Voice, Smart Subs, Dubbing for free", "Lồng tiếng, Phụ đề thông minh, Dubbing miễn phí", ""],
        ["SettingsButton", "Settings", "Cài đặt", ""],
        ["TabTranslationTts", "Translation & TTS", "Dịch & TTS", ""],
        ["TabVoiceCloning", "Voice Cloning", "Nhân bản giọng nói", ""],
        ["TabSettings", "Settings", "Cài đặt", ""],
        ["TabSystem", "System", "Hệ thống", ""],
        ["SelectSource", "1. Select source", "1. Chọn nguồn", ""],
        ["SelectTtsEngine", "2. Select TTS Engine", "2. Chọn công cụ TTS", ""],
        ["SelectVoice", "3. Select voice", "3. Chọn giọng nói", ""],
        ["VoiceFilterActive", "Voice filter: Active", "Lọc giọng: Bật", ""],
        ["Voice", "Voice:", "Giọng nói:", ""],
        ["LoadVoices", "Load Voices", "Tải giọng nói", ""],
        ["PreviewVoice", "Preview Voice", "Nghe thử giọng", ""],
        ["SettingUp", "Setting up...", "Đang thiết lập...", ""],
        ["Settings2", "Settings", "Cài đặt", ""],
        ["AdvancedSettings", "Advanced Settings", "Cài đặt nâng cao", ""],
        ["HashTranslation", "#Translation", "#Dịch", ""],
        ["SourceLanguage", "Source Language:", "Ngôn ngữ nguồn:", ""],
        ["TargetLanguage", "Target Language:", "Ngôn ngữ đích:", ""],
        ["ToneHint", "Customize it however you want — style, persona,...", "Tùy chỉnh theo ý bạn — phong cách, tính cách,...", ""],
        ["VoiceSpeed", "Voice Speed:", "Tốc độ giọng:", ""],
        ["SlowSlower", "Slow ← → Faster", "Chậm ← → Nhanh", ""],
        ["SpeedHint", "Adjusts the pace of the voiceover (steps of 5%)", "Điều chỉnh tốc độ giọng thuyết minh (bước 5%)", ""],
        ["HashBackgroundAudio", "#Background audio", "#Nhạc nền", ""],
        ["AddBgAudio", "Add Background Audio", "Thêm nhạc nền", ""],
        ["ClearBgAudio", "Clear", "Xóa", ""],
        ["BgConnectionError", "Connection error.", "Lỗi kết nối.", ""],
        ["SaveSettings", "Save Settings", "Lưu cài đặt", ""],
        ["ResetDefault", "Reset to Default", "Khôi phục mặc định", ""],
        ["LanguageSelect", "Select language:", "Chọn ngôn ngữ:", ""],
        ["PlaceholderBgPath", "Background audio file...", "Tệp nhạc nền...", ""],
        ["PlaceholderTone", "Translation tone (e.g. natural, formal, casual, storyteller...)", "Giọng điệu dịch (ví dụ: tự nhiên, trang trọng, thân mật, kể chuyện...)", ""],
        ["SystemMemory", "System Memory Usage: ", "Bộ nhớ hệ thống sử dụng: ", ""],
        ["BackendMemory", "System Backend Memory Usage: ", "Bộ nhớ phần sử dụng: ", ""],
        ["Version", "Version: ", "Phiên bản: ", ""],
        ["About", "About", "Giới thiệu", ""],
        ["SpeedPreview", "Adjust or preview the speed to see your new estimated total time.", "Điều chỉnh hoặc xem trước tốc độ để được ước tính tổng thời gian mới.", ""],
    ];

    /// <summary>
    /// Hands out the same array instance rather than a copy.
    /// </summary>
    internal static IEnumerable<string[]> AllRows => Rows;

    private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Build()
    {
        var result = new Dictionary<string, IReadOnlyDictionary<string, string>>();
        // codes[i] pairs with Rows column i + 1, so "en" reads index 1 and "vi" reads index 2; no
        // later column is read here.
        string[] codes = ["en", "vi"];

        for (int column = 0; column < codes.Length; column++)
        {
            // Ordinal comparison makes lookups case-sensitive, so "settings" would not find
            // "Settings".
            var table = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var row in Rows)
            {
                // The length check guards short rows; for example ["Voice", "Voice:"] yields an
                // "en" entry but no "vi" entry.
                if (row.Length > column + 1 && !string.IsNullOrEmpty(row[column + 1]))
                {
                    // Indexer assignment lets a later row with a repeated key overwrite the
                    // earlier text instead of throwing.
                    table[row[0]] = row[column + 1];
                }
            }
            result[codes[column]] = table;
        }

        // Runs after the built-in columns, so an entry whose code matches "en" or "vi" replaces
        // that whole table rather than merging into it.
        foreach (var (language, build) in Translations)
        {
            result[language.Code] = build();
        }

        return result;
    }
}

/*
 * Holds user preferences for languages, voices, audio devices, window size and subtitle styling,
 * and stores them as indented JSON in settings.json under the roaming application-data folder.
 * Load never throws. A missing file, an unreadable file, malformed JSON or a literal null each
 * give a fresh AppSettings with the initializer defaults. Save creates the folder if needed,
 * overwrites the whole file and lets I/O errors reach the caller.
 */
using System;
using System.IO;
using System.Text.Json;

namespace MineTec.com.Services
{
    public class AppSettings
    {
        /// <summary>
        /// Exposed as a constant so other code can reset BackgroundColor to it. In AARRGGBB form
        /// the alpha byte CC is 204 of 255, roughly 80% opacity.
        /// </summary>
        public const string DefaultBackgroundColor = "#CC000000";
            /// <summary>
            /// These five have no initializer, so they stay null on a fresh instance and whenever
            /// they are absent from the saved JSON.
            /// </summary>
            public string ListenSourceLanguage { get; set; }
            public string ListenTargetLanguage { get; set; }
            public string SpeakSourceLanguage { get; set; }
            public string SpeakTargetLanguage { get; set; }
            public bool ListenReadAloud { get; set; }

        /// <summary>
        /// Initializer defaults also fill in properties an older file lacks, because
        /// deserialization builds a default instance and then overwrites only the properties
        /// present in the JSON.
        /// </summary>
        public string UiLanguage { get; set; } = "en";

        public string SelectedInputLanguage { get; set; } = "Vietnamese (vi)";

        public string SelectedOutputLanguage { get; set; } = "English (en)";

        public string SelectedVoice { get; set; } = "Adrian";

        public string ListenDeviceId { get; set; } = "";

        public string ListenVoice { get; set; } = "Emma";

        public string ListenVoiceOutputId { get; set; } = "";

        public string InputDeviceId { get; set; } = "";

        public string OutputDeviceId { get; set; } = "";

        public double WindowWidth { get; set; } = 700;

        public double WindowHeight { get; set; } = 150;

        // Subtitle appearance.
        public string TranscriptFontFamily { get; set; } = "Segoe UI";

        public double TranscriptFontSize { get; set; } = 24;

        public string TranscriptFontColor { get; set; } = "White";

        // Translated subtitle font.
        public string TranslationFontFamily { get; set; } = "Segoe UI";

        public double TranslationFontSize { get; set; } = 24;
        public string TranslationFontColor { get; set; } = "Yellow";

        // Subtitle panel background colour.
        // AARRGGBB.
        // Default: semi-transparent black.
        public string BackgroundColor { get; set; } = DefaultBackgroundColor;
    }

    public static class SettingsService
    {
        private static readonly string Folder =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MineTec"
            );

        private static readonly string FilePath =
            Path.Combine(Folder, "settings.json");

        public static AppSettings Load()
        {
            try
            {
                if (!File.Exists(FilePath))
                    return new AppSettings();

                var json = File.ReadAllText(FilePath);

                // Deserialize returns null when the file holds the JSON literal null, hence the
                // fallback.
                return JsonSerializer.Deserialize<AppSettings>(json)
                       ?? new AppSettings();
            }
            catch
            {
                return new AppSettings();
            }
        }

        public static void Save(AppSettings settings)
        {
            Directory.CreateDirectory(Folder);

            var json = JsonSerializer.Serialize(
                settings,
                new JsonSerializerOptions
                {
                    WriteIndented = true
                }
            );

            File.WriteAllText(FilePath, json);
        }
    }
}

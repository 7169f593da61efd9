/*
 * Holds every user preference as plain auto-properties with initial values, so a fresh instance
 * already carries the defaults. SettingsService reads this class from JSON and writes it back, and
 * a saved file that lacks a key leaves that property at the value set here.
 */
using System.Collections.Generic;

namespace MineTec.com.Services
{
    public class AppSettings
    {
        /// <summary>
        /// Public constant that also serves as the initial value of BackgroundColor below, so other
        /// code can refer to the same default.
        /// </summary>
        public const string DefaultBackgroundColor = "#CC000000";

        /// <summary>
        /// The six language and voice id properties below have no initializer, so they stay null
        /// until a saved file or the UI sets them.
        /// </summary>
        public string ListenSourceLanguage { get; set; }
        public string ListenTargetLanguage { get; set; }
        public string SpeakSourceLanguage { get; set; }
        public string SpeakTargetLanguage { get; set; }
        public string SpeakVoiceId { get; set; }
        public string ListenVoiceId { get; set; }

        public string UiLanguage { get; set; } = "en";
        /// <summary>
        /// Input and output language defaults use the form "Name (code)", unlike UiLanguage, which
        /// holds only the code.
        /// </summary>
        public string SelectedInputLanguage { get; set; } = "Vietnamese (vi)";
        public string SelectedOutputLanguage { get; set; } = "English (en)";
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to it on a fresh instance.
        /// </summary>
        public List<string> RecentLanguages { get; set; } = new();

        public string SelectedVoice { get; set; } = "Adrian";
        public string ListenDeviceId { get; set; } = "";
        public string ListenVoice { get; set; } = "Emma";
        public string ListenVoiceOutputId { get; set; } = "";
        public string InputDeviceId { get; set; } = "";
        public string OutputDeviceId { get; set; } = "";

        public double WindowWidth { get; set; } = 700;
        public double WindowHeight { get; set; } = 150;

        // End-user display preferences for the subtitle box.
        public string TranscriptFontFamily { get; set; } = "Segoe UI";
        public double TranscriptFontSize { get; set; } = 24;
        public string TranscriptFontColor { get; set; } = "White";
        public string TranslationFontFamily { get; set; } = "Segoe UI";
        public double TranslationFontSize { get; set; } = 24;
        public string TranslationFontColor { get; set; } = "Yellow";
        public string BackgroundColor { get; set; } = DefaultBackgroundColor;

        // User-defined terms and names, stored as the text the user typed.
        public string CustomWords { get; set; } = "";

        /// <summary>
        /// ShowSpeakers and ListenReadAloud both default to false.
        /// </summary>
        public bool ShowSpeakers { get; set; }

        public bool ListenReadAloud { get; set; }

        // Push-to-talk: the microphone is open only while the push-to-talk key is held. Off by default.
        public bool PushToTalk { get; set; }

        /// <summary>
        /// The key is stored by name as a string, and it only matters while PushToTalk is true.
        /// </summary>
        public string PushToTalkKey { get; set; } = "RightCtrl";
    }
}

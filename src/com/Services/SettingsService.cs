/*
 * Persists AppSettings as indented JSON in a file under the user's roaming ApplicationData folder.
 * Loading never throws: any read or parse failure yields defaults. Saving creates the folder first
 * and lets errors propagate.
 */
using System;
using System.IO;
using System.Text.Json;

namespace MineTec.com.Services
{
    public static class SettingsService
    {
        private static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "MineTec");

        private static readonly string FilePath = Path.Combine(Folder, "settings.json");

        public static AppSettings Load()
        {
            try
            {
                if (!File.Exists(FilePath)) return new AppSettings();

                var json = File.ReadAllText(FilePath);
                // A file containing "null" also gives defaults. Keys missing from the file keep
                // the initializer values of AppSettings.
                return JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
            }
            catch
            {
                return new AppSettings();
            }
        }

        public static void Save(AppSettings settings)
        {
            // Creates the folder on the first save, and does nothing when it already exists.
            Directory.CreateDirectory(Folder);

            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            // Overwrites the whole file, so every property, including ones left at defaults, is
            // written out.
            File.WriteAllText(FilePath, json);
        }
    }
}

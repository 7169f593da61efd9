/*
 * Returns a random device identifier that is created once and kept in a text file under local
 * application data, so it survives restarts but not deletion of that file.
 */
using System;
using System.IO;

namespace MineTec.com.Services
{
    public static class DeviceIdService
    {
        private static readonly string Folder =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "MineTec"
            );

        private static readonly string FilePath =
            Path.Combine(Folder, "device-id.txt");

        public static string GetOrCreate()
        {
            Directory.CreateDirectory(Folder);

            if (File.Exists(FilePath))
            {
                var existing = File.ReadAllText(FilePath).Trim();

                // A file holding only whitespace is treated as absent and replaced.
                if (!string.IsNullOrWhiteSpace(existing))
                    return existing;
            }

            // Format N gives 32 hex digits with no hyphens.
            var deviceId = Guid.NewGuid().ToString("N");

            File.WriteAllText(FilePath, deviceId);

            return deviceId;
        }
    }
}

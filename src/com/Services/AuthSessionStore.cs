/*
 * Persists the login session between runs as JSON encrypted with Windows DPAPI in the current-user
 * scope, so only the same Windows user can decrypt it. The file lives under the local, non-roaming
 * application-data folder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using MineTec.com.Models;

namespace MineTec.com.Services
{
    public static class AuthSessionStore
    {
        private static readonly string Folder =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "MineTec");

        private static readonly string FilePath =
            Path.Combine(Folder, "auth-session.bin");

        /// <summary>
        /// Passed to both Protect and Unprotect, so data saved with one value cannot be read back
        /// with another.
        /// </summary>
        private static readonly byte[] Entropy =
            Encoding.UTF8.GetBytes("MineTec.AuthSession.v1");

        public static void Save(AuthSession session)
        {
            Directory.CreateDirectory(Folder);

            var json = JsonConvert.SerializeObject(session);
            var plain = Encoding.UTF8.GetBytes(json);

            var encrypted = ProtectedData.Protect(
                plain,
                Entropy,
                DataProtectionScope.CurrentUser);

            // Overwrites any previously saved session.
            File.WriteAllBytes(FilePath, encrypted);
        }

        public static AuthSession? Load()
        {
            if (!File.Exists(FilePath))
                return null;

            try
            {
                var encrypted = File.ReadAllBytes(FilePath);

                var plain = ProtectedData.Unprotect(
                    encrypted,
                    Entropy,
                    DataProtectionScope.CurrentUser);

                var json = Encoding.UTF8.GetString(plain);

                return JsonConvert.DeserializeObject<AuthSession>(json);
            }
            catch
            {
                Clear();
                return null;
            }
        }

        public static void Clear()
        {
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
    }
}

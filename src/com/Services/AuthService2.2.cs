/*
 * Provides a hardware-derived device identifier and two query-string GET calls to the backend,
 * each call using its own short-lived HttpClient.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DeviceId;
using Newtonsoft.Json;

namespace MineTec.com.Services
{
    public class AuthService2
    {
        public static string DeviceId
        {
            get
            {
                // Recomputed on every read from the machine name, system drive serial, processor
                // ID and motherboard serial, so it stays the same only while that name and
                // hardware do.
                return new DeviceIdBuilder()
               .AddMachineName()
               .AddSystemDriveSerialNumber()
               .AddProcessorId()
               .AddMotherboardSerialNumber()
               .ToString();
            }
        }

        public class UserLogin
        {
            public string email { get; set; }
            public int quota_minutes { get; set; }
            public bool success { get; set; }
            public string user_id { get; set; }
            public string verify { get; set; }
            public string vip { get; set; }
        }
        public static async Task<UserLogin> Login(string email)
        {
            using var http = new HttpClient();

            string url =
                "https://www.captionhub.example/verifyemails.php"
                + "?email="
                + Uri.EscapeDataString(email);

            // GetStringAsync throws on a non-success status. The body is mapped onto UserLogin by
            // matching JSON property names to its lower-case properties.
            string result = await http.GetStringAsync(url);

            return JsonConvert.DeserializeObject<UserLogin>(result);
        }

        public static async Task UpdateMinutes(
            string userId,
            int minutes)
        {
            // Zero or negative minutes send nothing; otherwise the response is awaited and then
            // discarded.
            if (minutes <= 0)
                return;

            using var http = new HttpClient();

            string url =
                "https://www.captionhub.example/update.php"
                + "?uid="
                + Uri.EscapeDataString(userId)
                + "&minutes="
                + minutes;

            await http.GetAsync(url);
        }

    }
}

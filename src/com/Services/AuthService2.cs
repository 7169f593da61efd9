/*
 * Static helpers for a second, simpler account flow that works by query-string GET requests. Each
 * call creates and disposes its own HttpClient. DeviceId derives a machine identifier from
 * hardware and system values each time it is read.
 */
using DeviceId;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
namespace MineTec.com.Services
{
    public class AuthService2
    {
        /// <summary>
        /// Lowercase property names match the JSON keys, so Newtonsoft maps them without
        /// attributes.
        /// </summary>
        public class UserLogin
        {
            public string email { get; set; }
            public int quota_minutes { get; set; }
            public bool success { get; set; }
            public string user_id { get; set; }
            public string verify { get; set; }
            public string vip { get; set; }
        }
        public static string DeviceId
        {
            get
            {
                // Builds the id from the machine name, system drive serial, processor id and
                // motherboard serial. It is recomputed on every access.
                return new DeviceIdBuilder()
                .AddMachineName()
                .AddSystemDriveSerialNumber()
                .AddProcessorId()
                .AddMotherboardSerialNumber()
                .ToString();
            }
        }
        public static async Task<UserLogin> Login(string email)
        {
             
            using (var http = new System.Net.Http.HttpClient())
            {
                var url = $"https://www.minetec.example/verifyemails.php?email={Uri.EscapeDataString(email)}";
                // GetStringAsync throws on a non-success status, so a failed lookup surfaces as an
                // exception rather than a null login.
                var json = await http.GetStringAsync(url);
                var login = Newtonsoft.Json.JsonConvert.DeserializeObject<UserLogin>(json);
                return login;
            }
        }

        public static async Task UpdateMinutes(string userId, int minutes)
        {
            // Zero or negative minutes return before any request.
            if (minutes <= 0) return;

            using (var http = new System.Net.Http.HttpClient())
            {
                var url =
                    $"https://www.minetec.example/update.php?uid={Uri.EscapeDataString(userId)}&minutes={minutes}";

                // The response is neither read nor checked, so a failed update is not reported to
                // the caller.
                await http.GetAsync(url);
            }
        }
    }
}

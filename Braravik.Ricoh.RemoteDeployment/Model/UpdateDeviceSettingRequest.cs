/*
 * Request body for the browser settings post. Json.NET serializes it under the attribute names, so
 * the device receives their exact spelling, such as savePassword and restrictUsageforUsers, and
 * not the property names.
 */
using Newtonsoft.Json;

namespace Braravik.Ricoh.RemoteDeployment.Model
{
    internal class UpdateDeviceSettingRequest
    {
        [JsonProperty("initialPage")]
        public string InitialPage { get; set; }

        [JsonProperty("savePassword")]
        public bool SavePasswords { get; set; }

        [JsonProperty("saveFormData")]
        public bool SaveFormData { get; set; }

        [JsonProperty("saveCookie")]
        public bool SaveCookie { get; set; }

        [JsonProperty("storeApplicationCache")]
        public bool StoreApplicationCache { get; set; }

        [JsonProperty("restrictUsageforUsers")]
        public bool RestrictUsageForUsers { get; set; }

        [JsonProperty("checkSSLError")]
        public bool CheckSSLError { get; set; }
    }
}

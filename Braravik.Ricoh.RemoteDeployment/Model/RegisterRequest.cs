/*
 * Request body for creating a shortcut; the device receives the attribute names url, name and
 * iconResource.
 */
using Newtonsoft.Json;

namespace Braravik.Ricoh.RemoteDeployment.Model
{
    internal class RegisterRequest
    {
        [JsonProperty("url")]
        public string EccUrl { get; set; }

        [JsonProperty("name")]
        public string ShortcutText { get; set; }

        [JsonProperty("iconResource")]
        public string Base64Image { get; set; }
    }
}

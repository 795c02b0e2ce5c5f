/*
 * Data object that Newtonsoft.Json fills from the snake_case fields of an authentication reply;
 * ExpiresAt is nullable, so an absent or null expires_at stays null.
 */
using Newtonsoft.Json;

namespace midaLio
{
    internal sealed class AuthResponse
    {
        [JsonProperty("o_auth_id")]
        public string OAuthId { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("expires_at")]
        public long? ExpiresAt { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }
    }
}

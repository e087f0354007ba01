/*
 * Holds the cuser_id and service_token string pair that System.Text.Json maps to and from JSON.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.JSNativeInterop.Defines
{
    public struct JsCookieResponse
    {
        [JsonPropertyName("cuser_id")]
        public string CUserId { get; set; }

        [JsonPropertyName("service_token")]
        public string ServiceToken { get; set; }
	}
}

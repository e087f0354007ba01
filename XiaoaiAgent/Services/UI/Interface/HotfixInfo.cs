/*
 * Maps a JSON hotfix response with System.Text.Json: an envelope holding code, message and a data
 * payload with version, URL, hash and changelog.
 */
using System.Text.Json.Serialization;

namespace XiaoaiAgent.Services.UI.Interface;

// Define a class to map the JSON response
class HotfixResponse
{
    [JsonPropertyName("code")]
    public int Code { get; set; }
    [JsonPropertyName("message")]
    public string Message { get; set; }
    /// <summary>
    /// Left null when the JSON has no data key.
    /// </summary>
    [JsonPropertyName("data")]
    public HotfixInfo Data { get; set; }
}

class HotfixInfo
{
    [JsonPropertyName("version")]
    public string Version { get; set; }
    [JsonPropertyName("url")]
    public string Url { get; set; }
    [JsonPropertyName("hash")]
    public string Hash { get; set; }
    [JsonPropertyName("changelog")]
    public string Changelog { get; set; }
}

/*
 * JSON model of an update manifest in which every field is nullable, so keys absent from the JSON
 * leave null. Version and date values stay raw strings with no parsing.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LUX.Models;

public sealed class UpdateManifest
{
    [JsonPropertyName("latest")]
    public string? Latest { get; set; }

    [JsonPropertyName("minSupported")]
    public string? MinSupported { get; set; }

    [JsonPropertyName("downloadUrl")]
    public string? DownloadUrl { get; set; }

    [JsonPropertyName("releasedUtc")]
    public string? ReleasedUtc { get; set; }

    [JsonPropertyName("changelog")]
    public List<string>? Changelog { get; set; }
}

/*
 * Client update progress, sent whole in StateContract's "update" member under the JSON names
 * below. ErrorMessage and UpdateLink may be null, and every flag defaults to false.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.App;

public class UpdateClientData
{
    [JsonPropertyName("isClientUpdating")]
    public bool IsClientUpdating { get; set; }
    [JsonPropertyName("isDownloading")]
    public bool IsDownloading { get; set; }
    [JsonPropertyName("hasError")]
    public bool HasError { get; set; }
    [JsonPropertyName("errorMessage")]
    public string? ErrorMessage { get; set; }
    [JsonPropertyName("updateLink")]
    public string? UpdateLink { get; set; }
    [JsonPropertyName("isUpgradableGnomeSoftware")]
    public bool IsUpgradableGnomeSoftware { get; set; }
}

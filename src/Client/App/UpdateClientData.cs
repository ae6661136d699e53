namespace Shared.Client.App;

public class UpdateClientData
{
    public bool IsClientUpdating { get; set; }
    public bool IsDownloading { get; set; }
    public bool HasError { get; set; }
    public string? ErrorMessage { get; set; }
    public string? UpdateLink { get; set; }
    public bool IsUpgradableGnomeSoftware { get; set; }
}

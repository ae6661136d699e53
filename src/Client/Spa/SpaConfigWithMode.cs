namespace Shared.Client.Spa;

public class SpaConfigWithMode
{
    public string Mode { get; set; }
    public string? Name { get; set; }
    public string? Key { get; set; }
}

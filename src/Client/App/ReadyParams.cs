/*
 * Ready-call options: automatic login and an optional stored settings blob.
 */
namespace Shared.Client.App;

public class ReadyParams
{
    public bool AutoLogin { get; set; }
    public string? StoredSettingsBlob { get; set; }
}

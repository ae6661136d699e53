/*
 * Callback signature carrying stored settings as one secure storage blob string.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public delegate void SendStoredSettingsDelegate(string secureStorageBlob);
}

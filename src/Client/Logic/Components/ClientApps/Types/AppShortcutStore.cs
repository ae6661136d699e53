namespace Shared.Client.Logic.Components.ClientApps.Types;

public class AppShortcutStore
{
    public void Clear()
    {
        throw new NotImplementedException();
    }
}

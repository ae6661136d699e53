namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface IActionCenterSession
    {
    }
}

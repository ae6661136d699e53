namespace Shared.Client.Logic.Components.Controller.Interface
{
    public interface IRemedyActionHandler
    {
    }
}

namespace Shared.Client.Logic.Components.Controller
{
    public interface IControllerFetcher
    {
    }
}

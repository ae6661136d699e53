namespace Shared.Client.Logic.Components.Login;

public interface ILoginHandler
{
}

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
    public interface IIncomingContractLogic<TContract>
    {
    }
}

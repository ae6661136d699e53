namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
    public class EmpowerIncomingContractLogic
    {
        public Task<object> ContractResponseAsync<TContract>(IIncomingContractLogic<TContract> contractLogic)
        {
            throw new NotImplementedException();
        }

        public void Logout()
        {
            throw new NotImplementedException();
        }

        public Task SuspendAsync()
        {
            throw new NotImplementedException();
        }

        public void Resume()
        {
            throw new NotImplementedException();
        }

        public void Shutdown()
        {
            throw new NotImplementedException();
        }
    }
}

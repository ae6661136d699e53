using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    public class EmpowerLiveApp : IDisposable
    {
        public EmpowerLiveApp(ITextMessageCommunication communication, StatusProvider statusProvider, bool isWeb)
        {
        }

        public Task<bool> PingAsync(int timeoutMilliseconds)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}

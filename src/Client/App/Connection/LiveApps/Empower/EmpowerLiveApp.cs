using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    public class EmpowerLiveApp
    {
        public EmpowerLiveApp(ITextMessageCommunication communication, StatusProvider statusProvider, bool isWeb)
        {
        }
    }
}

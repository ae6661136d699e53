/*
 * Creates an EmpowerLiveApp for each text message channel. All of them share one status provider
 * and a web flag fixed at construction, which LogicFactory sets only for the Web client type.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Factory;

public class EmpowerLiveAppFactory
{
    public EmpowerLiveAppFactory(StatusProvider statusProvider, bool isWeb)
    {
        _statusProvider = statusProvider;
        _isWeb = isWeb;
    }

    public EmpowerLiveApp Create(ITextMessageCommunication communication)
    {
        return new EmpowerLiveApp(communication, _statusProvider, _isWeb);
    }

    private readonly StatusProvider _statusProvider;
    private readonly bool _isWeb;
}

/*
 * Builds LoginLogic instances that share one login handler factory, controller login API and
 * action center, all fixed at construction. Each call supplies its own login data, auto-login
 * check and keepActionData flag, which defaults to false. SessionLogicFactory creates one of these
 * per session, so every login within a session reaches the same action center and controller login
 * API.
 */
using System;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.Logic.Factory;

public class LoginLogicFactory
{
    public LoginLogicFactory(LoginHandlerFactory loginHandlerFactory, ControllerLoginApi controllerLoginApi,
        IActionCenter actionCenter)
    {
        _loginHandlerFactory = loginHandlerFactory;
        _controllerLoginApi = controllerLoginApi;
        _actionCenter = actionCenter;
    }

    public LoginLogic Create(LoginData loginData, Func<bool> autoLoginEnabledProvider, bool keepActionData = false)
    {
        return new LoginLogic(_loginHandlerFactory, _controllerLoginApi, loginData, _actionCenter,
            autoLoginEnabledProvider, keepActionData);
    }

    private readonly LoginHandlerFactory _loginHandlerFactory;
    private readonly ControllerLoginApi _controllerLoginApi;
    private readonly IActionCenter _actionCenter;
}

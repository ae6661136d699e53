/*
 * Carries one sign-in's state between LoginLogic and its handlers; LoginLogic sets
 * UseStoredCredentials when the sign-in starts.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Login;

public class LoginData
{
    public ControllerUrl ControllerUrl { get; set; }
    public IdentityProvider IdentityProvider { get; set; }
    public bool UseStoredCredentials { get; set; }
    public string? OnBoardingOtpMessage { get; set; }
    /// <summary>
    /// A handler sets this when the controller asks for a second factor; the on-boarding handler
    /// shows it and may replace it.
    /// </summary>
    public IOtpSeed? OnBoardingOtpSeed { get; set; }
    public Toggle? ForceKeepMeSignedIn { get; set; }
    public List<IConsumable> Consumables { get; } = new();
}

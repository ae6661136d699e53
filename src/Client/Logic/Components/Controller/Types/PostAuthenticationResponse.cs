/*
 * Carries an optional password warning; null means none was given.
 */
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.Controller.Types;

public class PostAuthenticationResponse
{
    public PasswordWarningContract? PasswordWarning { get; set; }
}

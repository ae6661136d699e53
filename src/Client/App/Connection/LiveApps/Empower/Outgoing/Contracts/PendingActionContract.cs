/*
 * Builds the UI's JSON view of one pending action. FromAction tries each known action kind once
 * with an as-cast, then fills every field from whichever cast succeeded, so fields that belong to
 * other kinds stay null. The JsonPropertyName attributes fix the lower-camel names the UI reads.
 */
using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    /// <summary>
    /// One pending action as the UI shows it. A prompt the user answers by id (a user action)
    /// carries its id; a login action has none, since there is one at a time. Fields an action does
    /// not have are left out.
    /// </summary>
    public class PendingActionContract
    {
        /// <summary>
        /// Set only for a UserAction. The incoming respond logics take this Id back to find the
        /// prompt.
        /// </summary>
        [JsonPropertyName("id")]
        public string? Id { get; init; }

        /// <summary>
        /// A user action's own type, for example "otp"; otherwise the class name without "Action",
        /// for example "credentialsLogin".
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; init; } = "";

        /// <summary>
        /// The user action's message, else the on-boarding OTP login's message, else null.
        /// </summary>
        [JsonPropertyName("message")]
        public string? Message { get; init; }

        /// <summary>
        /// Comes from the action's ErrorMessage, together with ErrorCode below. Both are null when
        /// the action has no error.
        /// </summary>
        [JsonPropertyName("errorMessage")]
        public string? ErrorMessage { get; init; }

        [JsonPropertyName("errorCode")]
        public int? ErrorCode { get; init; }

        /// <summary>
        /// Filled only for actions that implement ILoginAction.
        /// </summary>
        [JsonPropertyName("logoutErrorMessage")]
        public string? LogoutErrorMessage { get; init; }

        /// <summary>
        /// Not nullable: an action that is not an IProcessingAction reports false.
        /// </summary>
        [JsonPropertyName("processing")]
        public bool Processing { get; init; }

        /// <summary>
        /// The user action's State rendered with ToString.
        /// </summary>
        [JsonPropertyName("state")]
        public string? State { get; init; }

        /// <summary>
        /// Set from every action, whatever its kind.
        /// </summary>
        [JsonPropertyName("groupIds")]
        public List<string> GroupIds { get; init; } = new();

        /// <summary>
        /// This flag and the flags down to ShowSuccessfulCheck come only from user actions and are
        /// null for every other kind.
        /// </summary>
        [JsonPropertyName("showFullscreen")]
        public bool? ShowFullscreen { get; init; }

        [JsonPropertyName("prioritized")]
        public bool? Prioritized { get; init; }

        [JsonPropertyName("dismissable")]
        public bool? Dismissable { get; init; }

        [JsonPropertyName("notSupported")]
        public bool? NotSupported { get; init; }

        [JsonPropertyName("showSuccessfulCheck")]
        public bool? ShowSuccessfulCheck { get; init; }

        [JsonPropertyName("source")]
        public string? Source { get; init; }

        /// <summary>
        /// The identity provider or the name the prompt is about.
        /// </summary>
        [JsonPropertyName("name")]
        public string? Name { get; init; }

        /// <summary>
        /// Set only for a PasswordExpirationAction.
        /// </summary>
        [JsonPropertyName("expires")]
        public string? Expires { get; init; }

        /// <summary>
        /// Taken from a credentials login, else from an external login.
        /// </summary>
        [JsonPropertyName("username")]
        public string? Username { get; init; }

        /// <summary>
        /// Set only for an AuthenticationLoginAction, like AutoLoginOngoing below.
        /// </summary>
        [JsonPropertyName("rememberMe")]
        public bool? RememberMe { get; init; }

        [JsonPropertyName("autoLoginOngoing")]
        public bool? AutoLoginOngoing { get; init; }

        /// <summary>
        /// Set only for an ExternalLoginAction.
        /// </summary>
        [JsonPropertyName("loginInProgress")]
        public bool? LoginInProgress { get; init; }

        /// <summary>
        /// Holds the ids of the offered certificates, not the certificates themselves.
        /// </summary>
        [JsonPropertyName("certificates")]
        public List<string>? Certificates { get; init; }

        /// <summary>
        /// The id of the selected certificate, or null when none is selected.
        /// </summary>
        [JsonPropertyName("selectedCertificate")]
        public string? SelectedCertificate { get; init; }

        [JsonPropertyName("showPinUi")]
        public bool? ShowPinUi { get; init; }

        /// <summary>
        /// On-boarding: Secret (enrol otpAuthUrl's secret, then a code), Code, Push or Fido2.
        /// </summary>
        [JsonPropertyName("otpType")]
        public string? OtpType { get; init; }

        /// <summary>
        /// Set only for an OnboardingOtpLoginAction.
        /// </summary>
        [JsonPropertyName("otpAuthUrl")]
        public string? OtpAuthUrl { get; init; }

        /// <summary>
        /// Kind-specific reads all go through as-casts and ?., so an action of a kind not listed
        /// still maps. Only its common IAction members are read.
        /// </summary>
        public static PendingActionContract FromAction(IAction action)
        {
            // Each cast runs once and gives null when the action is not of that kind. The fields
            // below read through these variables.
            var userAction = action as UserAction;
            var authentication = action as AuthenticationLoginAction;
            var certificate = action as CertificateLoginAction;
            var external = action as ExternalLoginAction;
            var onboarding = action as OnboardingOtpLoginAction;
            // Replace removes every "Action" in the class name, not only a trailing one, so
            // ActionCenterLoginAction would become "centerLogin". In the Name switch the first
            // matching case wins, and any other kind falls back to the external login's Provider.
            return new PendingActionContract
            {
                Id = userAction?.Id,
                Type = userAction?.Type ?? LowerCamel(action.GetType().Name.Replace("Action", "")),
                Message = userAction?.Message ?? onboarding?.Message,
                ErrorMessage = action.ErrorMessage?.Message,
                ErrorCode = action.ErrorMessage?.Code,
                LogoutErrorMessage = (action as ILoginAction)?.LogoutErrorMessage?.Message,
                Processing = (action as IProcessingAction)?.Processing ?? false,
                State = userAction?.State.ToString(),
                GroupIds = action.GroupIds,
                ShowFullscreen = userAction?.ShowFullscreen,
                Prioritized = userAction?.Prioritized,
                Dismissable = userAction?.Dismissable,
                NotSupported = userAction?.NotSupported,
                ShowSuccessfulCheck = userAction?.ShowSuccessfulCheck,
                Source = userAction?.Source,
                Name = action switch
                {
                    EnterPasswordExternalAction a => a.Name,
                    ReasonAction a => a.DisplayName,
                    RenewSamlTokenAction a => a.ProviderName,
                    RenewOidcTokenAction a => a.ProviderName,
                    _ => external?.Provider
                },
                Expires = (action as PasswordExpirationAction)?.Expires,
                Username = (action as CredentialsLoginAction)?.Username ?? external?.Username,
                RememberMe = authentication?.RememberMe,
                AutoLoginOngoing = authentication?.AutoLoginOngoing,
                LoginInProgress = external?.LoginInProgress,
                Certificates = certificate?.Certificates?.Select(c => c.Id).ToList(),
                SelectedCertificate = certificate?.SelectedCertificate?.Id,
                ShowPinUi = certificate?.ShowPinUi,
                OtpType = onboarding?.OtpType,
                OtpAuthUrl = onboarding?.OtpAuthUrl
            };
        }

        /// <summary>
        /// Lowers only the first character, using invariant rules, and returns an empty name
        /// unchanged.
        /// </summary>
        private static string LowerCamel(string name)
        {
            // For a one-character name, name[1..] is empty, so "X" becomes "x".
            return name.Length == 0 ? name : char.ToLowerInvariant(name[0]) + name[1..];
        }
    }
}

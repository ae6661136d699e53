/*
 * Localized user-facing messages, each a property that reads the current language's bundle through
 * I18NHelper.Localize at every access. A language change therefore shows in the very next read,
 * with no cached copies to refresh. A key absent from the bundle yields an empty string. The
 * public members are reachable outside this assembly; the internal ones only from within it.
 */
using System.Resources;

namespace Shared.Client.Resources;

public static class DisplayMessages {
    /// <summary>
    /// These four back the AuthenticationFailed overrides; their keys are prefixed with the
    /// matching class names.
    /// </summary>
    internal static string CredentialsFailed => I18NHelper.Localize("AuthenticationDisplayMessages.AuthenticationFailed");
    internal static string CertificateFailed => I18NHelper.Localize("CertificateAuthenticationDisplayMessages.AuthenticationFailed");
    internal static string SamlFailed => I18NHelper.Localize("SamlAuthenticationDisplayMessages.AuthenticationFailed");
    internal static string OidcFailed => I18NHelper.Localize("OidcAuthenticationDisplayMessages.AuthenticationFailed");
    /// <summary>
    /// Connection, controller and configuration errors all read keys under the "DisplayMessages."
    /// prefix.
    /// </summary>
    internal static string ApiIncompatibleError => I18NHelper.Localize("DisplayMessages.ApiIncompatibleError");
    internal static string ControllerConnectionError => I18NHelper.Localize("DisplayMessages.ControllerConnectionError");
    internal static string CouldNotEstablishConnection => I18NHelper.Localize("DisplayMessages.CouldNotEstablishConnection");
    internal static string InternalError => I18NHelper.Localize("DisplayMessages.InternalError");
    /// <summary>
    /// The certificate and pin errors here are public, unlike most neighbouring members.
    /// </summary>
    public static string InvalidCertificateError => I18NHelper.Localize("DisplayMessages.InvalidCertificateError");
    public static string InvalidCertificatePinError => I18NHelper.Localize("DisplayMessages.InvalidCertificatePinError");
    internal static string InvalidIdentityProvider => I18NHelper.Localize("DisplayMessages.InvalidIdentityProvider");
    internal static string InvalidControllerUrl => I18NHelper.Localize("DisplayMessages.InvalidControllerUrl");
    internal static string InvalidConfigurationUpdate => I18NHelper.Localize("DisplayMessages.InvalidConfigurationUpdate");
    internal static string InvalidConfigurationUpdateContactAdmin => I18NHelper.Localize("DisplayMessages.InvalidConfigurationUpdateContactAdmin");
    internal static string NotAController => I18NHelper.Localize("DisplayMessages.NotAController");
    internal static string LicenseError => I18NHelper.Localize("DisplayMessages.LicenseError");
    /// <summary>
    /// Onboarding, token and login failures share the "DisplayMessages." key prefix.
    /// </summary>
    internal static string OnBoardingFailedError => I18NHelper.Localize("DisplayMessages.OnBoardingFailedError");
    internal static string NoEntitlementToken => I18NHelper.Localize("DisplayMessages.NoEntitlementToken");
    internal static string InvalidClaimsToken => I18NHelper.Localize("DisplayMessages.InvalidClaimsToken");
    internal static string LoginFailed => I18NHelper.Localize("DisplayMessages.LoginFailed");
    /// <summary>
    /// Certificate handling errors; the last five are public, the first three internal.
    /// </summary>
    internal static string CertificateSignError => I18NHelper.Localize("DisplayMessages.CertificateSignError");
    internal static string CertificateNotFound => I18NHelper.Localize("DisplayMessages.CertificateNotFound");
    internal static string CertificateNotSupported => I18NHelper.Localize("DisplayMessages.CertificateNotSupported");
    public static string CertificatePinNotValid => I18NHelper.Localize("DisplayMessages.CertificatePinNotValid");
    public static string CertificateGeneralError => I18NHelper.Localize("DisplayMessages.CertificateGeneralError");
    public static string CertificateCancelled => I18NHelper.Localize("DisplayMessages.CertificateCancelled");
    public static string CertificateReaderNotSupported => I18NHelper.Localize("DisplayMessages.CertificateReaderNotSupported");
    public static string CertificateLibraryError => I18NHelper.Localize("DisplayMessages.CertificateLibraryError");
    /// <summary>
    /// Re-entry, one-time password and password errors for additional authentication steps.
    /// </summary>
    internal static string RadiusReEnter => I18NHelper.Localize("DisplayMessages.RadiusReEnter");
    internal static string InvalidOtp => I18NHelper.Localize("DisplayMessages.InvalidOtp");
    internal static string AdditionalAuthenticationFailed => I18NHelper.Localize("DisplayMessages.AdditionalAuthenticationFailed");
    internal static string InvalidPassword => I18NHelper.Localize("DisplayMessages.InvalidPassword");
    /// <summary>
    /// These four read keys under the separate "SamlResponse." prefix rather than
    /// "DisplayMessages.".
    /// </summary>
    internal static string SamlHttpResponseTitle => I18NHelper.Localize("SamlResponse.Title");
    internal static string SamlHttpResponseSuccessfullyAuthenticated => I18NHelper.Localize("SamlResponse.SuccessfullyAuthenticated");
    internal static string SamlHttpResponseCloseWindow => I18NHelper.Localize("SamlResponse.CloseWindow");
    internal static string SamlHttpResponseClose => I18NHelper.Localize("SamlResponse.Close");
    
    /// <summary>
    /// Onboarding and administrator texts; only the push message and the login failure are public.
    /// </summary>
    internal static string DefaultOnBoardingOtpMessage => I18NHelper.Localize("DisplayMessages.DefaultOnBoardingOtpMessage");
    public static string DefaultOnBoardingOtpPushMessage => I18NHelper.Localize("DisplayMessages.DefaultOnBoardingOtpPushMessage");
    public static string OnBoardingLoginFailed => I18NHelper.Localize("DisplayMessages.OnBoardingLoginFailed");
    internal static string PleaseContactYourAdministrator => I18NHelper.Localize("DisplayMessages.PleaseContactYourAdministrator");
    /// <summary>
    /// The client update errors are public.
    /// </summary>
    public static string ClientUpdateStartError => I18NHelper.Localize("DisplayMessages.ClientUpdateStartError");
    public static string ClientUpdateServiceError => I18NHelper.Localize("DisplayMessages.ClientUpdateServiceError");
    
    /// <summary>
    /// Each FIDO2 key differs from its property name, for example FIDO2IncorrectKeyError reads
    /// "DisplayMessages.FIDO2IncorrectKey", so search by key when renaming.
    /// </summary>
    internal static string FIDO2IncorrectKeyError => I18NHelper.Localize("DisplayMessages.FIDO2IncorrectKey");
    internal static string FIDO2UnsupportedPlatform => I18NHelper.Localize("DisplayMessages.FIDO2UnsupportedPlatform");
    internal static string FIDO2InvalidPinError => I18NHelper.Localize("DisplayMessages.FIDO2InvalidPin");
    internal static string FIDO2PinBlocked => I18NHelper.Localize("DisplayMessages.FIDO2PinBlocked");
    internal static string FIDO2InternalError => I18NHelper.Localize("DisplayMessages.FIDO2InternalError");
    internal static string FIDO2UserCancelled => I18NHelper.Localize("DisplayMessages.FIDO2UserCancelled");

    /// <summary>
    /// Public; reads "DisplayMessages.ProcessFailedToStart".
    /// </summary>
    public static string ProcessFailedToStart => I18NHelper.Localize("DisplayMessages.ProcessFailedToStart");
        
    // Login validation errors
    internal static string LoginValidationFailed => I18NHelper.Localize("errorMessage.empowerLogin.validationFailed");
    /// <summary>
    /// Login validation keys use the lowercase "errorMessage." scheme instead of the
    /// "DisplayMessages." prefix.
    /// </summary>
    internal static string UnsupportedUrl => I18NHelper.Localize("errorMessage.empowerLogin.unsupportedUrl");
    internal static string ProfilesControlledByAdmin => I18NHelper.Localize("errorMessage.empowerLogin.profilesControlledByAdmin");
    internal static string LoginCertNotTrusted => I18NHelper.Localize("errorMessage.empowerLogin.certNotTrusted");
    
    // JsonRpc request errors
    internal static string JsonRpcErrorRequestFailed => I18NHelper.Localize("errorMessage.jsonRpc.requestFailed");
    /// <summary>
    /// All JSON-RPC keys share the "errorMessage.jsonRpc." prefix.
    /// </summary>
    internal static string JsonRpcErrorInternalError => I18NHelper.Localize("errorMessage.jsonRpc.internalError");
    internal static string JsonRpcErrorNotImplemented => I18NHelper.Localize("errorMessage.jsonRpc.notImplemented");
    internal static string JsonRpcErrorTimeout => I18NHelper.Localize("errorMessage.jsonRpc.timeout");
    internal static string JsonRpcFullUrlInvalid => I18NHelper.Localize("errorMessage.jsonRpc.fullUrlInvalid");
    internal static string JsonRpcBadUriFormat => I18NHelper.Localize("errorMessage.jsonRpc.badUriFormat");
    internal static string JsonRpcSamlStopServer => I18NHelper.Localize("errorMessage.jsonRpc.samlStopServer");
    internal static string JsonRpcUaRequestNotFound => I18NHelper.Localize("errorMessage.jsonRpc.uaRequestNotFound");
    internal static string JsonRpcLoginStateInvalid => I18NHelper.Localize("errorMessage.jsonRpc.loginStateInvalid");
}

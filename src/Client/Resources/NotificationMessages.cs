/*
 * Localized notification titles and prompts, each read fresh from I18NHelper.Localize under the
 * "Notification." key prefix, so they follow the current language and yield an empty string for
 * missing keys.
 */
namespace Shared.Client.Resources;

public static class NotificationMessages {
    public static string RequireAttention => I18NHelper.Localize("Notification.RequireAttention");
    public static string NewRemedyMessages => I18NHelper.Localize("Notification.NewRemedyMessages");
    public static string TouchToTakeAction => I18NHelper.Localize("Notification.TouchToTakeAction");
    public static string DisplayMessageTitle => I18NHelper.Localize("Notification.DisplayMessageTitle");
    public static string EnterPasswordCredentialsTitle => I18NHelper.Localize("Notification.EnterPasswordCredentialsTitle");
    public static string EnterPasswordTitle => I18NHelper.Localize("Notification.EnterPasswordTitle");
    public static string ReasonTitle => I18NHelper.Localize("Notification.ReasonTitle");
    public static string OtpTitle => I18NHelper.Localize("Notification.OtpTitle");
    public static string ReauthenticateTitle => I18NHelper.Localize("Notification.ReauthenticateTitle");
}

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    /// <summary>
    /// What the UI and the sign-in handlers do with the action center of a session.
    /// </summary>
    public interface IActionCenterSession
    {
        event Func<Task>? OnAutoLoginCancelledAsync;
        void AppTriggered(string? id);
        Task AppCancelledAsync(string? id);
        void SendWeblink(string url);
        void SendSamlLink(string url, Guid? liveAppInstance);
        Task ActivateActionAsync(string id);
        Task DeactivateActionAsync(string id);
        void SendCurrentState();
        Task CancelAutoLoginAsync();
        Task ConfirmMessageOfTheDayAsync(string id, bool hideMessage);
    }
}

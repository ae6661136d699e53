namespace Shared.Client.Logic.Components.Ui
{
    /// <summary>
    /// An action that shows whether its submitted input is still being processed.
    /// </summary>
    public interface IProcessingAction
    {
        event ProcessingDoneDelegate? OnProcessingDone;
        bool Processing { get; set; }
    }
}

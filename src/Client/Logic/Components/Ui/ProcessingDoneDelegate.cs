/*
 * Parameterless callback signature, the type of IProcessingAction's OnProcessingDone event.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public delegate void ProcessingDoneDelegate();
}

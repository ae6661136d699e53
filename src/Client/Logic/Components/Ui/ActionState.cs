/*
 * States an action reports; Action itself raises UserInputReceived on submit and Done on finish.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public enum ActionState
    {
        UserInputReceived,
        Done,
        Ok,
        Error
    }
}

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class UnsupportedShortcutAction : UserAction
    {
        public UnsupportedShortcutAction(string source) : base(default!, default!, source)
        {
        }

        public event Func<Task>? OnDeactivateAsync;
        public override string Type { get; }
    }
}

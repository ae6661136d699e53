namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Tells the user that a shortcut from Source can't be opened here. It takes no input.
    /// </summary>
    public class UnsupportedShortcutAction : UserAction
    {
        private const string FixedId = "unsupported-shortcut";

        public UnsupportedShortcutAction(string source) : base(FixedId, string.Empty, source)
        {
            NotSupported = true;
        }

        public event Func<Task>? OnDeactivateAsync;

        public override async Task DeactivateAsync()
        {
            await OnDeactivateAsync.InvokeAsync().ConfigureAwait(false);
        }

        public override string Type => "unsupportedShortcut";
    }
}

/*
 * Asks the user for a reason, shown under a display name, with a claims suffix kept alongside it.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class ReasonAction : UserAction
    {
        public ReasonAction(string id, string claimsSuffix, string message, string displayName, string? groupId)
            : base(id, message, null, groupId)
        {
            ClaimsSuffix = claimsSuffix;
            DisplayName = displayName;
        }

        public string ClaimsSuffix { get; }
        public string DisplayName { get; }
        /// <summary>
        /// Null until the user gives a reason; it is the only settable property here.
        /// </summary>
        public string? Reason { get; set; }

        public override string Type => "reason";
    }
}

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    public class NotAcceptableRestErrorContract : RestErrorContract
    {
        public int MaxSupportedVersion { get; set; }
        public int MinSupportedVersion { get; set; }

        public static NotAcceptableRestErrorContract FromBody(string body)
        {
            throw new NotImplementedException();
        }
    }
}

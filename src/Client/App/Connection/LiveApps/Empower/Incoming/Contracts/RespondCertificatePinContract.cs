/*
 * The Id picks the prompt, and a null Pin is submitted as empty.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    public class RespondCertificatePinContract
    {
        public string? Id { get; set; }
        public string? Pin { get; set; }
    }
}

namespace Shared.Client.DeviceClaims.Interfaces;

public interface IOnDemandClaimProvider
{
}

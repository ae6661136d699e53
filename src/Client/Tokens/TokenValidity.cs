/*
 * Token states; Undefined is 0, so it is the default value.
 */
namespace Shared.Client.Tokens;

public enum TokenValidity
{
    Undefined,
    Valid,
    Ok,
    Expiring,
    NeedsRefresh,
    Expired
}

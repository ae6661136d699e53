namespace Shared.Base.Exceptions;

/// <summary>
/// The gateway could not process the claims token with this id.
/// </summary>
public class ClaimsTokenInvalidException : Exception
{
    public ClaimsTokenInvalidException(string message, Exception innerException, string tokenId) : base(message, innerException)
    {
        TokenId = tokenId;
    }

    public string TokenId { get; }
}

/// <summary>
/// The gateway wants a newer claims token than the one with this id.
/// </summary>
public class NewClaimsTokenRequiredException : Exception
{
    public NewClaimsTokenRequiredException(string message, Exception innerException, string tokenId) : base(message, innerException)
    {
        TokenId = tokenId;
    }

    public string TokenId { get; }
}

/// <summary>
/// The gateway wants a newer entitlement token than the one with this id.
/// </summary>
public class NewEntitlementTokenRequiredException : Exception
{
    public NewEntitlementTokenRequiredException(string message, Exception innerException, string tokenId) : base(message, innerException)
    {
        TokenId = tokenId;
    }

    public string TokenId { get; }
}

/// <summary>
/// The gateway refused the device claims token.
/// </summary>
public class InvalidDeviceClaimsException : Exception
{
    public InvalidDeviceClaimsException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

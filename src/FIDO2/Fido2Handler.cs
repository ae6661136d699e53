namespace Shared.FIDO2;

public class Fido2Handler
{
}

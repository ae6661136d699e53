/*
 * A profile switch's state with a timestamp; StateContract sends only the state.
 */
namespace Shared.Client.App;

public class SwitchingProfileInformation
{
    public ProfileSwitching SwitchingStatus { get; set; }
    public DateTimeOffset Timestamp { get; set; }
}

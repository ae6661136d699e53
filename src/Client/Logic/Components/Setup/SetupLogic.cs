using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Setup;

public class SetupLogic
{
    public SetupLogic(Setup setup, ISettingsManager settingsManager, Func<ControllerLoginApi> createControllerLoginApi)
    {
    }

    public event Action? OnSetupWillBeUpdated;
    public event Action? OnSetupUpdated;
    public event Action<string>? OnInitializeSetupResult;
    public bool WillMigrate { get; }

    public bool Process(Time currentTime)
    {
        throw new NotImplementedException();
    }

    public Task RetrieveSetupAsync()
    {
        throw new NotImplementedException();
    }

    public Task ReloadProfilesForWebAsync()
    {
        throw new NotImplementedException();
    }

    public Task SetProfileAsync(string profileId)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Adds the profile a profile link describes; null when it was added, otherwise why not.
    /// </summary>
    public Task<ErrorMessage?> AddProfileFromUrlAsync(string url)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Checks a profile link, its controller and CA, without adding the profile; null when valid.
    /// </summary>
    public Task<ErrorMessage?> ValidateUrlAsync(string url)
    {
        throw new NotImplementedException();
    }

    public Task RemoveProfileAsync(Profile profile)
    {
        throw new NotImplementedException();
    }

    public bool HandleProfileConfiguration(ProfileSettingsContract profileSettings, ConfiguringCollectiveIdentifier configuringCollectiveIdentifier, bool applyProfilesDirectly)
    {
        throw new NotImplementedException();
    }

    public Task ApplyProfileConfigurationsFromDiskAsync()
    {
        throw new NotImplementedException();
    }

    public bool ShouldTryReconnectOnTokenRenewal()
    {
        throw new NotImplementedException();
    }

    public void ResetAllUnavailableAtForCurrentProfileGroup()
    {
        throw new NotImplementedException();
    }

    public void RefreshSelectedProfile()
    {
        throw new NotImplementedException();
    }
}

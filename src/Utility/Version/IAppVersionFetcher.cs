/*
 * Declares a single method that returns an ApplicationVersion value.
 */
namespace Shared.Utility.Version;

public interface IAppVersionFetcher
{
    ApplicationVersion Version();
}

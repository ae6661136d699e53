using Shared.Client.Logic.Components.Session;

namespace Shared.Client.Logic.Components.Profiles;

/// <summary>
/// Picks the session to use among the sessions of one profile group.
/// </summary>
public static class ProfileSelectionExtensions
{
    /// <summary>
    /// As long as the failover waits after all profiles failed (SessionLogic), a profile that
    /// failed this recently is tried only after all others.
    /// </summary>
    private static readonly TimeSpan UnavailableFor = TimeSpan.FromMinutes(1);

    /// <summary>
    /// A lone session is taken as it is. In a group, preferred profiles (weight above 0) come
    /// before fallbacks, each picked by weight among those not recently unavailable, and the first
    /// whose controller answers is taken. When DNS itself does not answer, the candidate is kept,
    /// since other controllers can't be judged either. When none answers, one is picked by weight.
    /// Cancellation surfaces as OperationCanceledException.
    /// </summary>
    public static async Task<ISessionLogic> SelectSessionLogicAsync(this List<ISessionLogic> sessionLogics, DateTimeOffset now, CancellationToken cancellationToken)
    {
        if (sessionLogics.Count == 1)
        {
            return sessionLogics[0];
        }

        var random = new Random();
        var untried = sessionLogics.ToList();
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var available = untried.Where(s => now - s.UnavailableAt >= UnavailableFor).ToList();
            var preferred = available.Where(s => Weight(s) > 0).ToList();
            var candidates = preferred.Count > 0 ? preferred : available;
            if (candidates.Count == 0)
            {
                return sessionLogics.SelectSessionLogicOnWeight(random);
            }

            var candidate = candidates.SelectSessionLogicOnWeight(random);
            var reachable = await candidate.IsControllerReachable(cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            if (reachable != false)
            {
                return candidate;
            }

            untried.Remove(candidate);
        }
    }

    /// <summary>
    /// A random pick in proportion to the weights; with no weight above 0, any one of them.
    /// </summary>
    public static ISessionLogic SelectSessionLogicOnWeight(this List<ISessionLogic> sessionLogics, Random random)
    {
        var weighted = sessionLogics.Where(s => Weight(s) > 0).ToList();
        if (weighted.Count == 0)
        {
            return sessionLogics[random.Next(sessionLogics.Count)];
        }

        var pick = random.Next(weighted.Sum(Weight));
        return weighted.First(s => (pick -= Weight(s)) < 0);
    }

    private static int Weight(ISessionLogic sessionLogic) => sessionLogic.Profile.Grouping?.Weight ?? 1;
}

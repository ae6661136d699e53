namespace Shared.Client.Logic.Components.Session
{
    public static class SessionLogicSelectionExtensions
    {
        public static Task<ISessionLogic> SelectSessionLogicAsync(this List<ISessionLogic> sessionLogics, DateTimeOffset now, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public static ISessionLogic SelectSessionLogicOnWeight(this List<ISessionLogic> sessionLogics, Random random)
        {
            throw new NotImplementedException();
        }
    }
}

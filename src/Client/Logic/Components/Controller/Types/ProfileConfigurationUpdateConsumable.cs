/*
 * Wraps a callback as a consumable, so a profile configuration update can be applied later by
 * awaiting ApplyProfileConfigurationAsync.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// Consumable when profile configuration is updated.
    /// </summary>
    public class ProfileConfigurationUpdateConsumable : IConsumable
    {
        private readonly Func<Task> m_ApplyProfileConfigurationActionAsync;

        public ProfileConfigurationUpdateConsumable(Func<Task> applyProfileConfigurationAction)
        {
            m_ApplyProfileConfigurationActionAsync = applyProfileConfigurationAction;
        }

        /// <summary>
        /// With a null callback this completes without doing any work. Exceptions thrown by the
        /// callback reach the caller through the awaited task.
        /// </summary>
        public async Task ApplyProfileConfigurationAsync()
        {
            if (m_ApplyProfileConfigurationActionAsync != null)
            {
                await m_ApplyProfileConfigurationActionAsync();
            }
        }
    }
}

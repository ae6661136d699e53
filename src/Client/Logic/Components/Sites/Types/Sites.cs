/*
 * Wraps the map from site id to status that SitesLogic synchronizes against.
 */
using System.Collections.Generic;

namespace Shared.Client.Logic.Components.Sites.Types
{
    public class Sites
    {
        public Dictionary<string, SiteStatus> Statuses { get; }

        public Sites()
        {
            Statuses = new Dictionary<string, SiteStatus>();
        }

        /// <summary>
        /// Keeps the given dictionary itself, so later changes by the caller show through.
        /// </summary>
        public Sites(Dictionary<string, SiteStatus> statuses)
        {
            Statuses = statuses;
        }
    }
}

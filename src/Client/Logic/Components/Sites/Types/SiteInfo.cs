/*
 * Holds a site's fixed id and a settable gateway name.
 */
namespace Shared.Client.Logic.Components.Sites.Types
{
    public class SiteInfo
    {
        public SiteInfo(string siteId)
        {
            SiteId = siteId;
        }

        public string SiteId { get; }
        public string GatewayName { get; set; }
    }
}

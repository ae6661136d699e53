using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Cryptography;
using System.Text.RegularExpressions;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerOnBoarding
    {
        /// <summary>
        /// Gets the user section from the identity provider, then builds the key with the string
        /// overload. That overload returns null when the section is empty, even though this
        /// signature is non-nullable.
        /// </summary>
        public static string DistinguishedOnBoardingCookieKey(string caCertificate, IdentityProvider provider, DeviceInfo deviceInfo)
        {
            string userUniqueKey = provider.CreateDistinguishedOnBoardingCookieKey();
            return DistinguishedOnBoardingCookieKey(caCertificate, userUniqueKey, deviceInfo);
        }

        /// <summary>
        /// Creates a distinguish name user cookie key per identity provider + user + device and controller instance (CA Certificate).
        /// With defaults the key is: 
        /// onboardingcookie-7e:d6:62:44:ec:42:5d:50:72:8f:56:ce:50:28:2b:e6:ed:42:9b:c5:ca:6f:d3:7c:aa:71:b4:72:e6:fb:67:20-idp-base64{username}-d96a4f2c1007aaaf3f2bff8e20607a37cfd575bfba3fb29d6ac9ad9b050648e6
        /// </summary>
        public static string? DistinguishedOnBoardingCookieKey(string caCertificate, string? userSection, DeviceInfo deviceInfo)
        {
            // A null or empty user section yields null, never a key with an empty middle part.
            if (string.IsNullOrEmpty(userSection))
            {
                return null;
            }

            string onBoardingPrefix = GetOnBoardingPrefix(caCertificate);

            return $"{onBoardingPrefix}-{userSection}-{deviceInfo.DeviceId}";
        }

        /// <summary>
        /// The regex puts a colon after every character pair except the last, so thumbprint
        /// "a1b2c3" gives "onboardingcookie-a1:b2:c3".
        /// </summary>
        public static string GetOnBoardingPrefix(string caCertificate)
        {
            string sha256 = caCertificate.GetSha256ThumbprintLower();

            // split into pairs to match controller and AD FS key which uses 16 base
            return "onboardingcookie-" + Regex.Replace(sha256.ToLower(), "(..(?!$))", "$1:");
        }
    }
}

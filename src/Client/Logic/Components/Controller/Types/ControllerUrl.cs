/*
 * Pairs a controller address with optional Spa settings and gives them value equality: two
 * instances are equal when both the Uri and the SpaConfig compare equal.
 */
using System;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Spa;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public class ControllerUrl : IEquatable<ControllerUrl>
    {
        public readonly Uri Url;
        public SpaConfig? Spa { get; set; }

        public ControllerUrl(Uri url, SpaConfig? spa = null)
        {
            Url = url;
            Spa = spa;
        }

        public override string ToString()
        {
            return Url.ToString();
        }

        /// <summary>
        /// Hashes only the Url text, so instances that differ only in Spa share a hash code; a null
        /// Url hashes as 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Url != null ? Url.ToString().GetStableHashCode() : 0;
        }

        public bool Equals(ControllerUrl other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(Url, other.Url) && Equals(Spa, other.Spa);
        }

        /// <summary>
        /// Any object that is not a ControllerUrl becomes null through the cast and compares
        /// unequal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return Equals(obj as ControllerUrl);
        }
    }
}

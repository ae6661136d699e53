/*
 * Holds an override source IP and raises OnOverrideSrcUpdated only when an assignment actually
 * changes the value.
 */
using System;

namespace Shared.Client.Logic.Provider
{
    public class OverrideSrcIpProvider
    {
        private string _overrideSrcIp;
        public event Action OnOverrideSrcUpdated;

        public string OverrideSrcIp
        {
            get => _overrideSrcIp;
            set
            {
                var old = _overrideSrcIp;
                _overrideSrcIp = value;
                // Strings compare by value, so assigning equal text, or null over null, raises
                // nothing.
                if (_overrideSrcIp != old)
                {
                    OnOverrideSrcUpdated?.Invoke();
                }
            }
        }
    }
}

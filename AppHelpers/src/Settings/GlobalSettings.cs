using System.Collections.Generic;

namespace App.Helpers.Settings
{
    /// <summary>
    /// Process-wide key/value store; the lazy singleton has no lock, so first access from two
    /// threads can create two instances.
    /// </summary>
    public class GlobalSettings
    {
        public const string ServerHost = "https://api-server.example/";

        /// <summary>
        /// The setting that points the named hosts at this machine: a host the code names is
        /// returned unchanged unless MINDFULLNESS_CDN_HOST (for the CDN host) or
        /// MINDFULLNESS_API_HOST (for an API host) is set, in which case that value is used.
        /// </summary>
        public static string HostSetting(string namedHost, bool cdn = false)
        {
            var local = System.Environment.GetEnvironmentVariable(cdn ? "MINDFULLNESS_CDN_HOST" : "MINDFULLNESS_API_HOST");
            return string.IsNullOrWhiteSpace(local) ? namedHost : local;
        }
        private static GlobalSettings _settigns;

        private Dictionary<string, object> _store;
        public const string AdConsentFormPresent = "AdConsentFormPresent";
        public const string Config = "config";
        public const string ProductsList = "sku_list";
        public const string EmotionList = "EmotionList";

        private GlobalSettings()
        {
            _store = new Dictionary<string, object>();
        }

        public static GlobalSettings Instance
        {
            get
            {
                if (_settigns == null)
                {
                    _settigns = new GlobalSettings();
                }

                return _settigns;
            }
        }

        public Dictionary<string, object> Store => _store;

        /// <summary>
        /// Overwrites an existing key instead of throwing as Dictionary.Add would on a duplicate.
        /// </summary>
        public void AddStore(string key, object value)
        {

            if (_store.ContainsKey(key))
            {
                _store.Remove(key);
            }
            _store.Add(key, value);
        }


        public const string Organization = "userorganization";
        public const string OrganizationBenefits = "userorganizationinheritbenefits";
        public const string OrganizationOwner = "organizationOwner";
        public const string OrganizationId = "OrganizationId";
        public const string AvailableSubscriptions = "AvailableSubscriptions";

        public const string RegisterDeviceProcessToken = "RegisterDeviceProcessToken";
    }
}

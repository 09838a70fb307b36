/*
 * Holds application settings whose server-supplied values are stored raw in private backing
 * fields. Each getter substitutes a built-in default when the stored value is unset or outside its
 * accepted range. Setters never validate, so a bad value is kept but never read back. Ad placement
 * identifiers and the sign-in client id are fixed values, and the notification hub settings are
 * plain properties with no fallback.
 */
namespace App.Helpers.Settings
{
    public class ApplicationConfiguration
    {
        public string CdnUrl { get; set; }
        /// <summary>
        /// Starts at 0, so PercentOfMediaAsBeingWatched reports 0.7 until a server value is
        /// assigned.
        /// </summary>
        private double _percentWatchedServerValue = default;
        private const double _defaultValue = 70d;
        public static string AndroidGooglePlacementId => "<android-ad-unit-id>";

        public static string iOSGooglePlacementId => "<ios-ad-unit-id>";

        /// <summary>
        /// Stays 0 until assigned, which AdOptionClose treats as unset and maps to 3.
        /// </summary>
        private int _adClosedServerValue;
   
        private int _adClickedServerValue;
        private const int _defaultAdClosedTime = 3;
        private const int _defaultAdClickedTime = 23;
        public int AdOptionClose
        {
            // Zero or anything over 12 falls back to 3, so an unset or out-of-range server value
            // still gives a usable interval.
            get => _adClosedServerValue == 0 || _adClosedServerValue > 12 ? _defaultAdClosedTime : _adClosedServerValue;
            set => _adClosedServerValue = value;
        }


        public int AdOptionClick
        {
            // Zero or anything over 120 falls back to 23.
            get => _adClickedServerValue == 0 || _adClickedServerValue > 120 ? _defaultAdClickedTime : _adClickedServerValue;
            set => _adClickedServerValue = value;
        }


        /// <summary>
        /// A value of exactly 1 counts as a fraction and stays 1, and negative values pass through
        /// unchanged.
        /// </summary>
        public double PercentOfMediaAsBeingWatched
        {
            // Accepts a fraction or a percentage: 0 gives 0.7, 85 gives 0.85, 0.6 stays 0.6.
            get => _percentWatchedServerValue == 0 ? 0.7 : _percentWatchedServerValue > 1 ? _percentWatchedServerValue / 100 : _percentWatchedServerValue;
            set => _percentWatchedServerValue = value;
        }

        public const string _pubcliShareUrlDefaultValue = "https://media-share.example/media/";
        public const string _organizationInviteUrlDefaultValue = "https://media-share.example/media/organization/";
        private string _pubcliShareUrlServerValue;
        public string PublicShareUrl
        {
            // An empty or blank server value falls back to the built-in share link.
            get => string.IsNullOrWhiteSpace(_pubcliShareUrlServerValue) ? _pubcliShareUrlDefaultValue : _pubcliShareUrlServerValue;
            set => _pubcliShareUrlServerValue = value;
        }
        private string _organizationInviteUrlvalue;
        public string OrgInviteUrl
        {
            // This uses the same fallback as PublicShareUrl: null, empty or blank gives the
            // organization invite default.
            get => string.IsNullOrWhiteSpace(_organizationInviteUrlvalue) ? _organizationInviteUrlDefaultValue : _organizationInviteUrlvalue;
            set => _organizationInviteUrlvalue = value;
        }

        public const string GoogleServerClientId = "<google-server-client-id>";
        public string NotificationHubName { get; set; }
        public string NotificationHubConnectionString { get; set; }
    }
}

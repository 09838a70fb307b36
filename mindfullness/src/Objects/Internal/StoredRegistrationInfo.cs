using Newtonsoft.Json;

namespace mindfullness.src.Objects.Internal
{
    /// <summary>
    /// Offloads information relevant
    /// to local indications of an 
    /// instance pulling with push notifications
    /// </summary>
    public class StoredRegistrationInfo
    {
        public StoredRegistrationInfo()
        {
        }

        /// <summary>
        /// Restores from ToString output. An empty or whitespace string leaves the defaults: a null
        /// token and user id 0.
        /// </summary>
        public StoredRegistrationInfo(string objString)
        {
            if (!string.IsNullOrWhiteSpace(objString))
            {
                var deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<StoredRegistrationInfo>(objString);
                this.DeviceToken = deserialized.DeviceToken;
                this.UserId = deserialized.UserId;
            }
        }

        /// <summary>
        /// Last registered device token
        /// </summary>
        public string DeviceToken { get; set; }

        /// <summary>
        /// User id relevant to the token
        /// </summary>
        public long UserId { get; set; }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}

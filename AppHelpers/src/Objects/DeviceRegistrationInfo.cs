/*
 * Device registration data: user ID, provider token, a GUID user tag, and the device OS,
 * manufacturer and model as plain strings.
 */
using System;

namespace App.Helpers.Objects
{
    public class DeviceRegistrationInfo
    {
        public long UserId { get; set; }
        public string ProviderToken { get; set; }
        public Guid UserTag { get; set; }
        public string DeviceOs { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceModel { get; set; }
    }
}

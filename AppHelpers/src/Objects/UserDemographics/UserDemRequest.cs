using System.Collections.Generic;

namespace App.Helpers.Objects.UserDemographics
{
    /// <summary>
    /// The demographics question the server asks; TypeOfRequest "-1" means none.
    /// </summary>
    public class UserDemRequest
    {
        public string TypeOfRequest { get; set; }
        public string GeneralDescription { get; set; }
        public string RequestDescription { get; set; }
        public List<RequestItem> RequestData { get; set; }

        public class RequestItem
        {
            public string Value { get; set; }
        }
    }
}

/*
 * Public profile data that UserPortal.SavePublicUser sends: a display name and a nullable integer
 * sex.
 */
using Newtonsoft.Json;

namespace App.Helpers.Objects
{
    public class PublicUser
    {
        public string PublicName { get; set; }
        public int? PublicSex { get; set; }
    }
}

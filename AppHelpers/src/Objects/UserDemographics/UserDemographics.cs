namespace App.Helpers.Objects.UserDemographics
{
    /// <summary>
    /// One answer to a demographics question; the age group is a range of birth years.
    /// </summary>
    public class UserDemographics
    {
        public long UserId { get; set; }
        public int AgeGroupStart { get; set; }
        public int AgeGroupEnd { get; set; }
        public int Education { get; set; }
        public int Travel { get; set; }
    }
}

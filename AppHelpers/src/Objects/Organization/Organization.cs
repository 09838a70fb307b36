namespace App.Helpers.Objects.Organization
{
    /// <summary>
    /// A group that buys subscriptions for its members.
    /// </summary>
    public class Organization : BaseModel
    {
        public string Name { get; set; }
        public long OwnerId { get; set; }
    }
}

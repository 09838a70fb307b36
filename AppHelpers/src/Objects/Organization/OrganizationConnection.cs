namespace App.Helpers.Objects.Organization
{
    /// <summary>
    /// The link of a user to an organization.
    /// </summary>
    public class OrganizationConnection : BaseModel
    {
        public long OrganizationId { get; set; }
        public long UserId { get; set; }
        public bool InheritBenefits { get; set; }
    }
}

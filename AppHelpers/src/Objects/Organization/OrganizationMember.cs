namespace App.Helpers.Objects.Organization
{
    /// <summary>
    /// A member as the owner sees it; LinkId names the member's connection.
    /// </summary>
    public class OrganizationMember
    {
        public long LinkId { get; set; }
        public long UserId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool InheritBenefits { get; set; }
    }
}

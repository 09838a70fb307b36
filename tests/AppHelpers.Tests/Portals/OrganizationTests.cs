/*
 * Tests organization membership and seat sharing against a backend, all aimed at the single
 * organization id in Team. Each test drives the callback-style OrganizationPortal methods through
 * Portal.Call, or through Portal.Status when the expected outcome is an HTTP status. The Members
 * and Join helpers are reused across tests, so joins made in one test can change the counts
 * another test reads.
 */
using System.Net;
using App.Helpers.Objects.Organization;
using App.Helpers.Portals;

namespace AppHelpers.Tests.Portals;

/// <summary>Organizations: joining by invitation, and the owner sharing its subscription seats.</summary>
[Collection("Backend")]
public class OrganizationTests(Backend b)
{
    /// <summary>
    /// Every call in this class targets this one organization id.
    /// </summary>
    const long Team = 71;

    /// <summary>
    /// Returns the member count of Team; the first test compares it before and after a join.
    /// </summary>
    static Task<int> Members() => Portal.Call<int>((ok, fail) => OrganizationPortal.GetUsersCount(ok, null, Team, fail));

    /// <summary>
    /// Connects the current caller to Team by saving a connection that carries only the
    /// organization id.
    /// </summary>
    static Task Join() => Portal.Call((ok, fail) => OrganizationPortal.SaveOrganizationConnection(ok, new OrganizationConnection { OrganizationId = Team }, null, fail));

    [Fact]
    public async Task AnInvitedUserJoinsAndLeavesTheOrganization()
    {
        var invited = await Portal.Call<Organization>((ok, fail) => OrganizationPortal.GetOrganization(ok, null, Team, fail));
        // The count is read before Join, so the expected value after joining is exactly one more.
        var count = await Members();
        await Join();
        var joined = await Portal.Call<Organization>((ok, fail) => OrganizationPortal.GetOrganizationByConnection(ok, null, fail));
        // Comparing tuples checks the organization name and the new count in one assertion: if
        // there were 5 members before, joined must report Team's name and Members must now return
        // 6.
        Assert.Equal((invited.Name, count + 1), (joined.Name, await Members()));
        // Disabling the connection must leave the caller with no organization, which the next
        // lookup expects as null.
        await Portal.Call((ok, fail) => OrganizationPortal.DisableOrganizationConnection(ok, null, fail));
        Assert.Null(await Portal.Call<Organization>((ok, fail) => OrganizationPortal.GetOrganizationByConnection(ok, null, fail)));
    }

    [Fact]
    public async Task AUserFoundsAndRenamesTheirOrganization() => await b.As(Portal.New("founder"), async _ =>
    {
        await Portal.Call((ok, fail) => OrganizationPortal.Save(ok, new Organization { Name = "Перша" }, null, fail));
        // The second save uses a different name, and the lookup after it must return that name,
        // not the first.
        await Portal.Call((ok, fail) => OrganizationPortal.Save(ok, new Organization { Name = "Друга" }, null, fail));
        Assert.Equal("Друга", (await Portal.Call<Organization>((ok, fail) => OrganizationPortal.GetOrgByUser(ok, null, fail))).Name);
    });

    [Fact]
    public async Task TheOwnerSharesSubscriptionSeatsUpToTheLimit()
    {
        // Two separate joins add members, so members[seats] below has an entry to index past the
        // seats handed out.
        await b.As(Portal.New("member"), _ => Join());
        await b.As(Portal.New("member"), _ => Join());
        await b.As("108411053128786464832", async _ => // the owner, olena@example.com as the Google stand-in signs her in
        {
            var seats = await Portal.Call<int>(ok => OrganizationPortal.GetAvailableSubscriptions(ok, null, Team));
            // Only the list stored under the key true is used for granting and checking seats.
            var members = (await Portal.Call<Dictionary<bool, List<OrganizationMember>>>(ok => OrganizationPortal.GetOrganizationMembers(ok, null, Team)))[true];
            // Grants already held are removed first, so the adds below start from members holding
            // none.
            foreach (var m in members.Where(m => m.InheritBenefits))
                await Portal.Call<string>(ok => OrganizationPortal.RemoveSubscriptionFromUser(ok, null, m.LinkId));
            // With seats = 2, members[0] and members[1] each get a grant, and members[2] is the
            // one expected to be refused.
            foreach (var m in members.Take(seats))
                await Portal.Call<string>((ok, fail) => OrganizationPortal.AddSubscriptionToUser(ok, null, m.LinkId, fail));
            // One grant past the available count must be answered with 409 Conflict, not a
            // success.
            Assert.Equal(HttpStatusCode.Conflict, await Portal.Status<string>((ok, fail) => OrganizationPortal.AddSubscriptionToUser(ok, null, members[seats].LinkId, fail)));
            Assert.All(members, m => Assert.False(string.IsNullOrEmpty(m.Name)));
        });
    }
}

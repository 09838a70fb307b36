/*
 * Tests saving and reading subscriptions and receipts, and checks that premium content follows a
 * saved purchase. Every purchase comes from the Purchase builder with a token from Portal.New. The
 * tests use the v1 SubscriptionPortal and the v2 one aliased as V2, together with TrainingPortal
 * to check unlocked lessons. A token reused by a second caller is expected to raise
 * SubscriptionAlreadyInUse.
 */
using System.Net;
using App.Helpers.Objects;
using App.Helpers.Objects.Exceptions;
using App.Helpers.Portals;
using V2 = App.Helpers.Portals.v2;

namespace AppHelpers.Tests.Portals;

/// <summary>Subscriptions: only a purchase this test saves unlocks premium content.</summary>
[Collection("Backend")]
public class SubscriptionTests(Backend b)
{
    /// <summary>
    /// Builds a purchase from one token; OrderId is "GPA." followed by the token, so saving the
    /// same token twice also repeats the order id. PurchasedDate is the current time in Unix
    /// milliseconds.
    /// </summary>
    static SubscriptionInfo Purchase(string token) => new()
    {
        PurchaseToken = token, OrderId = "GPA." + token, SkuType = 2, SubscriptionDetails = "svitlopremium",
        PackageName = "com.full.mind.mindfullness", PurchasedDate = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
    };

    [Fact]
    public async Task AnUnpaidUserHasNoSubscription()
    {
        // Both the v2 lookup and the v1 lookup by b.UserId must find nothing.
        Assert.Null(await Portal.Call<SubscriptionInfo>((ok, fail) => V2.SubscriptionPortal.Get(ok, null, fail)));
        Assert.Null(await Portal.Call<SubscriptionInfo>((ok, fail) => SubscriptionPortal.Get(ok, null, b.UserId, fail)));
    }

    [Fact]
    public async Task ASavedPurchaseUnlocksPremiumCourses() => await b.As(Portal.New("buyer"), async id =>
    {
        // SaveAsync returns the saved record directly instead of through callbacks.
        var saved = await V2.SubscriptionPortal.SaveAsync(Purchase(Portal.New("purchase")));
        var read = await Portal.Call<SubscriptionInfo>((ok, fail) => SubscriptionPortal.Get(ok, null, id, fail));
        var course = await Portal.Call<Training>((ok, fail) => TrainingPortal.Details(ok, null, 12, fail));
        // The saved subscription must stay valid for more than 27 days from now.
        Assert.True(saved.ValidUntil > DateTime.UtcNow.AddDays(27));
        // The v1 lookup must return the same record, and course 12 must then list 3 lessons.
        Assert.Equal((saved.Id, 3), (read.Id, course.Lessons.Count));
    });

    [Fact]
    public async Task APurchaseTokenOfAnotherUserIsRefusedAsAlreadyInUse()
    {
        var token = Portal.New("purchase");
        await b.As(Portal.New("first-buyer"), _ => V2.SubscriptionPortal.SaveAsync(Purchase(token)));
        // The second save of the same token, made outside the b.As lambda, must throw instead of
        // returning a record.
        await Assert.ThrowsAsync<SubscriptionAlreadyInUse>(() => V2.SubscriptionPortal.SaveAsync(Purchase(token)));
    }

    [Fact]
    public async Task ReceiptsAreSavedAndASubscriptionIsDeleted() => await b.As(Portal.New("receipts"), async id =>
    {
        var apple = await Portal.Call<SubscriptionInfo>((ok, fail) => SubscriptionPortal.SaveAppleReceipt(Purchase(Portal.New("apple")), null, ok, fail));
        var apple2 = await Portal.Call<SubscriptionInfo>((ok, fail) => V2.SubscriptionPortal.SaveAppleReceipt(Purchase(Portal.New("apple")), null, ok, fail));
        var android = await Portal.Call<SubscriptionInfo>((ok, fail) => V2.SubscriptionPortal.SaveAndroidReceipt(Purchase(Portal.New("android")), null, ok, fail));
        // All three receipts, from both portal versions, must carry the id passed into the lambda
        // as their UserId.
        Assert.Equal(new[] { id, id, id }, new[] { apple.UserId, apple2.UserId, android.UserId });
        Assert.Equal("true", await Portal.Call<string>((ok, fail) => SubscriptionPortal.Delete(ok, null, apple.Id, fail)));
        // Deleting an id a second time must give 404 NotFound, after the first delete answered
        // "true".
        Assert.Equal(HttpStatusCode.NotFound, await Portal.Status<string>((ok, fail) => SubscriptionPortal.Delete(ok, null, apple.Id, fail)));
    });
}

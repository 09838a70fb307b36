/*
 * Tests device registration through the server's queue, direct registration, and authenticating
 * and linking a device whose token another account owns. Stopwatch timings show that the portals
 * retry on their own: the queue status poll is repeated while the entity is still processing, and
 * GetLink repeats empty answers. Every device token comes from Portal.New, so each run registers
 * new devices.
 */
using System.Diagnostics;
using System.Net;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.Portals.AsyncQueueProcess;
using App.Helpers.Portals.UserAuthentication;

namespace AppHelpers.Tests.Portals;

/// <summary>Device registration through the server's queue, and device authentication and linking.</summary>
[Collection("Backend")]
public class DeviceTests(Backend b)
{
    [Fact]
    public async Task AQueuedRegistrationIsPolledAgainUntilItIsCompleted()
    {
        var token = Portal.New("fcm");
        // SaveV2 answers with a queue id instead of the device; the device can be read only after
        // the queue reports it completed.
        var queueId = await Portal.Call<string>((ok, fail) => RegisteredDevicePortal.SaveV2(ok, new DeviceRegistrationInfo { ProviderToken = token, DeviceOs = "Android" }, null, fail));
        var clock = Stopwatch.StartNew();
        // GetEntityStatus calls back only once the status is final, so the elapsed time includes
        // the portal's own requeue.
        var status = await Portal.Call<QueueProcessingObject>((ok, fail) => QueueProcessportal.GetEntityStatus(ok, queueId, null, fail));
        Assert.True(clock.Elapsed > TimeSpan.FromSeconds(2.5), "the first poll answers Processing and is requeued after 3 s");
        Assert.Equal("Completed", status.Status);
        var device = await Portal.Call<DeviceRegistrationInfo>((ok, fail) => RegisteredDevicePortal.GetByDeviceToken(ok, token, null, fail));
        var mine = await Portal.Call<DeviceRegistrationInfo>((ok, fail) => RegisteredDevicePortal.Get(ok, null, fail));
        // The registered device must belong to the fixture's user, and Get must return the device
        // with this token.
        Assert.Equal((b.UserId, token), (device.UserId, mine.ProviderToken));
    }

    [Fact]
    public async Task ADeviceRegisteredDirectlyGetsItsId() =>
        Assert.True(await Portal.Call<long>((ok, fail) => RegisteredDevicePortal.Save(ok, new DeviceRegistrationInfo { ProviderToken = Portal.New("fcm") }, null, fail)) > 0);

    [Fact]
    public async Task ADeviceOfAnotherUserIsLinkedBeforeItIsAuthenticated()
    {
        var token = Portal.New("fcm");
        // The token is registered by another freshly signed-in account, and b.As then switches
        // back to the tester.
        await b.As(Portal.New("first-owner"), _ => Portal.Call<long>((ok, fail) => RegisteredDevicePortal.Save(ok, new DeviceRegistrationInfo { ProviderToken = token }, null, fail)));
        // Authenticating a device that another account owns fails with PartialContent, which
        // Portal.Status returns.
        Assert.Equal(HttpStatusCode.PartialContent, await Portal.Status<string>((ok, fail) => UserDevicePortal.AuthenticateDevice(ok, token, null, fail)));
        await Portal.Call<string>((ok, fail) => UserDevicePortal.LinkDevice(ok, token, null, fail));
        var clock = Stopwatch.StartNew();
        var code = await Portal.Call<string>((ok, fail) => UserDevicePortal.GetLink(ok, token, null, fail));
        Assert.True(clock.Elapsed > TimeSpan.FromSeconds(0.9), "an empty answer is retried until the link is done");
        // After linking, GetLink yields an eight-digit code, and authentication then succeeds with
        // a non-empty answer.
        Assert.Matches("^[0-9]{8}$", code);
        Assert.NotEmpty(await Portal.Call<string>((ok, fail) => UserDevicePortal.AuthenticateDevice(ok, token, null, fail)));
    }
}

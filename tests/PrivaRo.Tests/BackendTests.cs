/*
 * Runs the API server in-process and drives it through the app's cloud service. A call made with
 * no session must throw UnauthorizedAccessException. A signed-in user then finds an admin
 * relationship type, creates a baby with it, uploads one sleep range, and must find it in the
 * event listing with the relationship's name. After logout, calls are refused again. The server
 * address and user reach the service through process-wide environment variables.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using PrivaRo.Models;
using PrivaRo.Models.DTORanges;
using PrivaRo.Services;
using Xunit;

namespace PrivaRo.Tests
{
    public class BackendTests
    {
        [Fact]
        public async Task UploadedRangeIsListedAndCallsWithoutSessionAreRefused()
        {
            // Port 0 lets the system pick a free port, and BaseUrl gives the address actually
            // bound. await using stops the server when the test ends, even on failure.
            await using var server = await BabyCareApi.Server.StartAsync("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("PRIVARO_API_URL", server.BaseUrl);
            Environment.SetEnvironmentVariable("PRIVARO_USER_NAME", "Ana Diaz");
            Environment.SetEnvironmentVariable("PRIVARO_USER_EMAIL", "ana@example.com");
            var cloud = new AzureCloudService();
            // Logging out first makes the test start without a session whatever the service held,
            // so the next call must be refused.
            await cloud.LogoutAsync();

            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => cloud.InvokeApiAsync("/tables/RelationshipType", HttpMethod.Get));

            var token = await new PublicClientApplication(Locations.ClientID, Locations.Authority).AcquireTokenAsync(Locations.Scopes, null);
            var user = await cloud.LoginAsync(token.IdToken);
            var type = (await cloud.InvokeApiAsync("/tables/RelationshipType", HttpMethod.Get)).ToObject<RelationshipType[]>().First(t => t.IsAdmin);
            var baby = new BabyProfile { BabyName = "Leo", Relationships = new() { new Relationship { UserId = user.Id, RelationshipTypeId = type.Id } } };
            var babyId = (await cloud.InvokeApiAsync("/tables/BabyProfile", baby, HttpMethod.Post)).ToObject<string>();

            // The sleep runs from three hours ago to two hours ago, wholly in the past.
            var start = DateTime.UtcNow.AddHours(-3);
            var range = new SleepDTO { Sleeps = new[] { new SleepTime { Id = "s1", Start = start, End = start.AddHours(1), UserId = user.Id, BabyProfileId = babyId } } };
            Assert.NotNull(await cloud.InvokeApiAsync("/tables/SleepTimeRange", range, HttpMethod.Post));

            var listed = (JArray)await cloud.InvokeApiAsync("/tables/EventByBabyProfileId?babyProfileId=" + babyId + "&idEvent=1", HttpMethod.Get);
            var history = listed.ToObject<History[]>().Single();
            Assert.Equal("s1", history.Id);
            Assert.Equal(type.RelationshipName, history.RealtionshipType);

            await cloud.LogoutAsync();
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => cloud.InvokeApiAsync("/tables/RelationshipType", HttpMethod.Get));
        }
    }
}

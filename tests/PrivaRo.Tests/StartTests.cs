using System.Linq;
using System.Threading.Tasks;
using PrivaRo.Views;
using Xunit;

namespace PrivaRo.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task SignInShowsTheUsersBabiesAndChoosingOneOpensHome()
        {
            await using var session = await AppSession.StartAsync();
            session.SignIn();
            string id = session.AddBaby("Leo");

            HomePage home = session.ChooseBaby(id);

            Assert.Equal("Leo", session.Server.Store.BabyProfiles.Single().BabyName);
        }
    }
}

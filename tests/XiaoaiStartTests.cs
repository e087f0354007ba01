extern alias xiaoai;

using System.Text.Json.Nodes;

namespace Program.Tests
{
    public class XiaoaiStartTests
    {
        [Fact]
        public void MainPageMessagesAreAnsweredThroughTheProgramsContainer()
        {
            long id = XiaoaiHost.Send("request_get_app_version", new JsonObject());

            var version = (string)XiaoaiHost.Page.Posts.Next(id)["response"]!["data"]!["version"]!;
            // The expected value is the App assembly's own version, so it follows whatever the
            // build stamps.
            Assert.Equal(typeof(xiaoai::XiaoaiAgent.App).Assembly.GetName().Version!.ToString(), version);
        }
    }
}

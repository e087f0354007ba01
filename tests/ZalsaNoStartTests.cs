using System.Text.Json.Nodes;
using RennoRen.Helper;

namespace Program.Tests
{
    public class ZalsaNoStartTests
    {
        [Fact]
        public void SearchFileCommandLineIsSearchedWhenThePageRegistersItsIntent()
        {
            _ = ZalsaNoHost.Router;
            MainHelper.GetInstance().ProcessCommandLine(new[] { "--search_file", "{\"name\":\"report\",\"file_type\":\"PDF\"}" });

            long id = ZalsaNoHost.Send("register_intent", new JsonObject());

            var data = ZalsaNoHost.Page.Next(id)["response"]!["data"]!;
            Assert.Equal(100, (int)data["intent"]!);
            var name = (string)JsonNode.Parse((string)data["msg"]!)!["name"]!;
            Assert.StartsWith("report ", name);
            Assert.Equal(32, (int)JsonNode.Parse(name.Substring("report ".Length))!["condition"]!["file_type"]!);
        }
    }
}

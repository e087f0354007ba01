using System.Text.Json.Nodes;
using RennoRen.Helper;

namespace Program.Tests
{
    public class ZalsaNoStartTests
    {
        [Fact]
        public void SearchFileCommandLineIsSearchedWhenThePageRegistersItsIntent()
        {
            // Reading Router makes sure the host is set up before the command line is processed.
            _ = ZalsaNoHost.Router;
            // The file type names the search filter: PDF, and DOC for text documents.
            foreach (var (fileType, filter) in new[] { ("PDF", 32), ("DOC", 64) })
            {
                // The doubled braces in the interpolated string produce the JSON object's single
                // braces.
                MainHelper.GetInstance().ProcessCommandLine(new[] { "--search_file", $"{{\"name\":\"report\",\"file_type\":\"{fileType}\"}}" });

                long id = ZalsaNoHost.Send("register_intent", new JsonObject());

                var data = ZalsaNoHost.Page.Next(id)["response"]!["data"]!;
                Assert.Equal(100, (int)data["intent"]!);
                // msg is JSON whose name is "report " followed by another JSON object holding the
                // search condition.
                var name = (string)JsonNode.Parse((string)data["msg"]!)!["name"]!;
                Assert.StartsWith("report ", name);
                Assert.Equal(filter, (int)JsonNode.Parse(name.Substring("report ".Length))!["condition"]!["file_type"]!);
            }
        }
    }
}

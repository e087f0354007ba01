using System.IO.Compression;
using System.Text.Json.Nodes;

namespace Program.Tests
{
    public class ZalsaNoServiceTests
    {
        [Fact]
        public void RegisteredDevicesListReceivesThisPc()
        {
            long id = ZalsaNoHost.Send("register_devices_list", new JsonObject());

            var devices = ZalsaNoHost.Page.Next(id)["response"]!["data"]!["device_list"]!.AsArray();
            // This PC is listed first.
            Assert.Equal("local_pc", (string)devices[0]!["device_id"]!);
        }

        [Fact]
        public void AiServiceStateIsPushedToTheRegisteredId()
        {
            long id = ZalsaNoHost.Send("register_aiservice_state_change", new JsonObject());

            // The first push answers the registration. Repairing pushes a second status to the
            // same id.
            Assert.Equal(1, (int)ZalsaNoHost.Page.Next(id)["response"]!["data"]!["status"]!);
            ZalsaNoHost.Send("repair_aiservice", new JsonObject());
            Assert.Equal(1, (int)ZalsaNoHost.Page.Next(id)["response"]!["data"]!["status"]!);
        }

        [Fact]
        public void ModelStatusAndDeviceInfoAreAnswered()
        {
            long status = ZalsaNoHost.Send("request_aisearch_model_status", new JsonObject());
            long device = ZalsaNoHost.Send("request_get_device_info", new JsonObject());

            // Both requests are sent before either answer is read. Next picks each answer by its
            // id.
            Assert.Equal((int)AISearchCLR.SearchServiceStatus.SERVICE_STATUS_STARTED, (int)ZalsaNoHost.Page.Next(status)["response"]!["data"]!["status"]!);
            Assert.False((bool)ZalsaNoHost.Page.Next(device)["response"]!["data"]!["ai_pc_flag"]!);
        }

        [Fact]
        public void FileOperationsAnswerNotExistsForAMissingFile()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("files").FullName, "here.txt");
            File.WriteAllText(file, "x");

            long there = ZalsaNoHost.Send("check_file_exist", new JsonObject { ["file_path"] = file });
            long missing = ZalsaNoHost.Send("open_file", new JsonObject { ["file_path"] = file + ".gone" });

            // 0 means the file exists and 1 means it does not. open_file gives the same 1 for a
            // missing file.
            Assert.Equal(0, (int)ZalsaNoHost.Page.Next(there)["response"]!["data"]!["status"]!);
            Assert.Equal(1, (int)ZalsaNoHost.Page.Next(missing)["response"]!["data"]!["status"]!);
        }

        [Fact]
        public void ZipHighlightExtractsTheChosenEntry()
        {
            // Two archives of the same name in two folders: each opens its own entry.
            var name = $"pack{Environment.TickCount64}.zip";
            // The tick count makes the archive name unique per run, so earlier extractions don't
            // match. The second pass must replace the first pass's "inner text" at the same path.
            foreach (var text in new[] { "inner text", "other text" })
            {
                var zip = Path.Combine(Directory.CreateTempSubdirectory("zip").FullName, name);
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    // The empty first entry puts second.txt at index 1, matching inner_index.
                    archive.CreateEntry("first.txt");
                    using var writer = new StreamWriter(archive.CreateEntry("second.txt").Open());
                    writer.Write(text);
                }

                ZalsaNoHost.Send("open_zip_highlight", new JsonObject { ["file_path"] = zip, ["inner_index"] = 1, ["inner_name"] = "second.txt" });

                // FileOperatorService extracts under %ProgramData%\Vendor\ZipExtraTemp\<zip name>\.
                var extracted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Vendor\ZipExtraTemp\", name, "second.txt");
                // Extraction is not awaited. This polls for up to 100 × 100 ms = 10 s until the
                // expected text appears.
                for (int i = 0; i < 100 && !(File.Exists(extracted) && File.ReadAllText(extracted) == text); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(text, File.ReadAllText(extracted));
            }
        }
    }
}

extern alias xiaoai;

using System.Text.Json.Nodes;
using DocumentFormat.OpenXml.Packaging;

namespace Program.Tests
{
    // The "mi-note" frame's messages through the router its frame service creates.
    public class XiaoaiNotesTests
    {
        /// <summary>
        /// One router for the whole class, created the first time the class is used.
        /// </summary>
        private static readonly xiaoai::RennoRen.JSNativeInterop.XiaomiNoteWebMsgRouter router_ = NewRouter();

        private static xiaoai::RennoRen.JSNativeInterop.XiaomiNoteWebMsgRouter NewRouter()
        {
            var router = new xiaoai::RennoRen.JSNativeInterop.XiaomiNoteWebMsgRouter();
            router.Init();
            return router;
        }

        // Sends a frame message and returns the data of the answer posted to the frame.
        private static JsonNode Ask(string method, JsonObject parameters)
        {
            long id = XiaoaiHost.NextId();
            router_.OnMessageReceived(XiaoaiHost.Query(id, method, parameters));
            // The answer is taken from the note frame's posts. A code other than 0 fails here,
            // before the data is read.
            var response = XiaoaiHost.NoteFrame.Posts.Next(id)["response"]!;
            Assert.Equal(0, (int)response["code"]!);
            return response["data"]!;
        }

        private static JsonNode Modify(JsonNode note, string content)
        {
            // Sends the note's own id, tag and folder with color 1 and empty extra_info and
            // stickyTime, and returns the updated entry.
            return Ask("note_request_modify_note", new JsonObject
            {
                ["note_id"] = (string)note["id"]!, ["tag"] = (string)note["tag"]!, ["color_id"] = 1, ["content"] = content,
                ["note_folder_id"] = (string)note["folderId"]!, ["extra_info"] = "", ["stickyTime"] = "",
            })["entry"]!;
        }

        [Fact]
        public void NoteCreatedInAFolderAndModifiedIsFoundBySearch()
        {
            var folder = Ask("note_request_create_note_folder", new JsonObject { ["subject"] = "旅行" })["entry"]!;
            var note = Ask("note_request_create_note", new JsonObject
            {
                ["note_folder_id"] = (string)folder["id"]!, ["note_type"] = "text", ["color_id"] = 1,
            })["entry"]!;
            Modify(note, "<text>周末去杭州看西湖</text>");

            var found = Ask("note_request_search_note", new JsonObject { ["query_string"] = "西湖", ["begin_tag"] = "", ["limit_num"] = 10 })["entries"]!.AsArray();

            // Single also fails when the search finds more than one note.
            Assert.Equal((string)note["id"]!, (string)Assert.Single(found)!["id"]!);
            Assert.Equal((string)folder["id"]!, (string)found[0]!["folderId"]!);
        }

        [Fact]
        public void ModifiedNoteKeepsItsFormerContentAsAVersionToRestore()
        {
            var note = Ask("note_request_create_note", new JsonObject { ["note_folder_id"] = "0", ["note_type"] = "text", ["color_id"] = 0 })["entry"]!;
            // Keeps the updated entry, so the second modify sends the state after the first.
            note = Modify(note, "初稿");
            Modify(note, "二稿");

            // Created, then modified twice: a single version, holding the content from before the
            // second modify, that is, the first draft.
            var versions = Ask("note_request_get_history_versions_of_single_note", new JsonObject { ["note_id"] = (string)note["id"]! })["versions"]!.AsArray();
            var restored = Ask("note_request_restore_to_history_version_of_single_note", new JsonObject
            {
                ["note_id"] = (string)note["id"]!, ["version"] = (string)Assert.Single(versions)!["version"]!,
            })["entry"]!;

            Assert.Equal("初稿", (string)restored["content"]!);
        }

        [Fact]
        public void NoteExportedToDocxHoldsTheNoteText()
        {
            // The folder is deleted in finally. The document, declared inside try, is closed
            // before that runs.
            string folder = Directory.CreateTempSubdirectory("xiaoai-note-export-").FullName;
            string input = Path.Combine(folder, "note.md"), output = Path.Combine(folder, "note.docx");
            File.WriteAllText(input, "# 旅行计划\n\n- [x] 订票\n\n周末去杭州看西湖\n");
            try
            {
                var data = Ask("note_request_export_note", new JsonObject
                {
                    ["export_type"] = "docx", ["input_markdown_file_path"] = input, ["output_file_path"] = output,
                });

                Assert.Equal(0, (int)data["status"]!);
                using var document = WordprocessingDocument.Open(output, false);
                string text = document.MainDocumentPart!.Document.Body!.InnerText;
                Assert.Contains("旅行计划", text);
                // The checked list item "[x]" comes out as a ballot box with check.
                Assert.Contains("☑", text);
                Assert.Contains("周末去杭州看西湖", text);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

using System.Text.Json.Nodes;
using AISearchCLR;

namespace Program.Tests
{
    public class ZalsaNoSearchTests
    {
        /// <summary>
        /// Writes each file into a fresh temp folder, then hands the folder to search. The folder
        /// is passed only after every file exists, so the search sees all of them. Calling it with
        /// no files still registers an empty folder.
        /// </summary>
        private static string MakeFolder(params (string name, string text)[] files)
        {
            var dir = Directory.CreateTempSubdirectory("search").FullName;
            foreach (var (name, text) in files)
            {
                File.WriteAllText(Path.Combine(dir, name), text);
            }
            SearchBusinessCLRWrapper.GetInstance().HandleSearchPathUpdate(false, dir);
            return dir;
        }

        [Fact]
        public void SearchPostsTheMatchingFilesOfTheFolderToThePage()
        {
            // Only the two names containing "alpha" in any letter case should match. All three
            // files count toward the indexing total.
            MakeFolder(("alpha report.txt", "x"), ("Alpha.docx", "y"), ("beta.txt", "z"));
            // Registered before the search runs, but its answer is read at the end.
            long countId = ZalsaNoHost.Send("register_indexing_files_count", new JsonObject());

            long id = ZalsaNoHost.Send("search", new JsonObject { ["text"] = "alpha" });

            var data = ZalsaNoHost.Page.Next(id)["response"]!["data"]!;
            // Files are flattened across groups and sorted ordinally, so group order doesn't
            // matter. "Alpha.docx" sorts first because 'A' (65) is below 'a' (97).
            var names = data["file_list"]!.AsArray()
                .SelectMany(group => group!["files"]!.AsArray())
                .Select(file => Path.GetFileName((string)file!["file_path"]!))
                .OrderBy(name => name, StringComparer.Ordinal).ToList();
            Assert.Equal(new[] { "Alpha.docx", "alpha report.txt" }, names);
            Assert.Equal("Alpha.docx", Path.GetFileName((string)data["best_match"]![0]!["file_path"]!));
            Assert.Equal(3, (int)ZalsaNoHost.Page.Next(countId)["response"]!["data"]!["count"]!);
        }

        [Fact]
        public void SearchByFileTypePagesTheFilesOfThatType()
        {
            // Page 2 with page size 2 is the last page, so search_end is true. The numbers are
            // sent as strings.
            MakeFolder(("gamma1.txt", ""), ("gamma2.txt", ""), ("gamma3.txt", ""), ("gamma.docx", ""));

            long id = ZalsaNoHost.Send("search_by_file_type", new JsonObject
            {
                ["text"] = "gamma", ["file_type"] = "64", ["current_page"] = "2", ["page_size"] = "2",
            });

            var data = ZalsaNoHost.Page.Next(id)["response"]!["data"]!;
            Assert.Single(data["file_list"]!.AsArray());
            Assert.True((bool)data["search_end"]!);
        }

        [Fact]
        public void MatchPointsComeFromTheFileText()
        {
            // The first line has no "delta", so only the second and third lines give points.
            MakeFolder(("delta notes.txt", "first line\nthe delta is here\nand delta again"));
            long searchId = ZalsaNoHost.Send("search", new JsonObject { ["text"] = "delta" });
            var file = ZalsaNoHost.Page.Next(searchId)["response"]!["data"]!["file_list"]![0]!["files"]![0]!;

            // file_id and file_uid come from the search answer, so the search must run first.
            long id = ZalsaNoHost.Send("get_filecontent_matchpoints", new JsonObject
            {
                ["text"] = "delta", ["file_id"] = (string)file["file_id"]!, ["file_type"] = "64", ["file_uid"] = (string)file["file_uid"]!,
            });

            var points = ZalsaNoHost.Page.Next(id)["response"]!["data"]!["txt_match_points"]!.AsArray();
            Assert.Equal(2, points.Count);
            Assert.Contains("<em>delta</em> is here", (string)points[0]!["file_content_hightlight"]!);

            // A media file's overlapping highlights are merged into one match point.
            var ui = RennoRen.Helper.IocHelper.GetService<RennoRen.Services.UI.Interface.ISearchUIService>();
            ((SearchUICLRWrapper)ui!).OnMatchPointsResult(new MatchPointsSearchRes { query_id = id, file_uid = "clip", MediaHighlights = new()
            {
                new MediaHighlight { StartPoint = 1000, EndPoint = 5000, HLFileContent = "" },
                new MediaHighlight { StartPoint = 3000, EndPoint = 9000, HLFileContent = "" },
                new MediaHighlight { StartPoint = 4000, EndPoint = 4500, HLFileContent = "" },
            } });
            // 1000–5000 and 3000–9000 overlap into 1000–9000, and 4000–4500 lies inside it. That
            // leaves one point.
            var media = ZalsaNoHost.Page.Next(id)["response"]!["data"]!["match_points"]!.AsArray();
            Assert.Equal((1000, 9000), ((int)media.Single()!["start_point"]!, (int)media.Single()!["end_point"]!));
        }

        [Fact]
        public void SearchHistoryKeepsTheLatestFirstAndCanBeEdited()
        {
            MakeFolder();
            foreach (var word in new[] { "one", "two", "one" })
            {
                // Each search is answered before the next is sent, so the history order is fixed.
                ZalsaNoHost.Page.Next(ZalsaNoHost.Send("search", new JsonObject { ["text"] = word }));
            }
            // Sends a new request on every call, so it reflects the latest removal or clear.
            var history = () => ZalsaNoHost.Page.Next(ZalsaNoHost.Send("get_search_history", new JsonObject()))["response"]!["data"]!["record"]!
                .AsArray().Select(n => (string)n!).ToList();
            Assert.Equal("one", history()[0]);
            Assert.Equal("two", history()[1]);

            ZalsaNoHost.Send("remove_record", new JsonObject { ["text"] = "one" });
            Assert.DoesNotContain("one", history());

            ZalsaNoHost.Send("clear_history", new JsonObject());
            Assert.Empty(history());
        }
    }
}

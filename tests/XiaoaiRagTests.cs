extern alias xiaoai;

using System.Text;
using System.Text.Json.Nodes;
using RagWebMsgRouter = xiaoai::RennoRen.JSNativeInterop.RagWebMsgRouter;

namespace Program.Tests
{
    // The knowledge-base frame ("ai-knowledge"): messages go through the program's RagWebMsgRouter,
    // created as RagWebViewService does; answers (request id) and pushes (id 0) come back through
    // RagUIService to the frame.
    public class XiaoaiRagTests
    {
        /// <summary>
        /// One router for the whole class, so every test's messages and pushes pass through the
        /// same instance.
        /// </summary>
        private static readonly RagWebMsgRouter router_ = NewRouter();
        /// <summary>
        /// Pushes taken off id 0 that did not match the caller at the time; they are shared by
        /// every Push call.
        /// </summary>
        private static readonly List<JsonNode> pushes_ = new();

        private static RagWebMsgRouter NewRouter()
        {
            // Reading XiaoaiHost.Router runs XiaoaiHost's static setup first, so whatever it
            // builds exists before this router's Init.
            _ = XiaoaiHost.Router;
            var router = new RagWebMsgRouter();
            router.Init();
            return router;
        }

        private static long Send(string method, JsonObject parameters)
        {
            long id = XiaoaiHost.NextId();
            router_.OnMessageReceived(XiaoaiHost.Query(id, method, parameters));
            return id;
        }

        /// <summary>
        /// Takes one post off for the id, so calling it twice for one id reads two different
        /// messages.
        /// </summary>
        private static JsonNode Data(long id) => XiaoaiHost.RagFrame.Posts.Next(id)["response"]!["data"]!;

        // The next push the frame received that matches; the others are kept for the next look.
        private static JsonNode Push(string type, Func<JsonNode, bool> match)
        {
            // The lock is held across the wait, so only one caller takes pushes off id 0 at a
            // time.
            lock (pushes_)
            {
                var push = pushes_.FirstOrDefault(p => (string?)p["type"] == type && match(p));
                while (push == null)
                {
                    // Pushes carry id 0, so this waits for the next one the frame gets.
                    var next = Data(0);
                    if ((string?)next["type"] == type && match(next))
                    {
                        return next;
                    }
                    // Kept so a push meant for another knowledge base or type is not lost to the
                    // caller that needs it.
                    pushes_.Add(next);
                }
                // Removed so a kept push is matched only once.
                pushes_.Remove(push);
                return push;
            }
        }

        // A new knowledge base with a text file the test wrote; returns it once the file is in the parsed list.
        private static (string kb, JsonNode file) KnowledgeBase(string text)
        {
            // A fresh id per call, so bases and their files never collide across tests or runs.
            string kb = Guid.NewGuid().ToString();
            Data(Send("rag_create_knowledgebase", new JsonObject { ["id"] = kb, ["name"] = "gulls" }));
            string path = Path.Combine(Environment.GetEnvironmentVariable("XIAOAI_RAG_ROOT")!, kb + ".txt");
            File.WriteAllText(path, text);
            // The file's name is the base id, which is what the list later reports as its name.
            var file = new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["name"] = kb, ["format"] = "txt", ["path"] = path };
            Data(Send("rag_add_file_to_knowledgebase", new JsonObject { ["id"] = kb, ["itemList"] = new JsonArray(file) }));
            // Each parsing push for this base leads to one look at the list; it returns once list
            // "0" holds an item.
            while (true)
            {
                Push("fileParsing", p => (string?)p["kbid"] == kb);
                var parsed = Data(Send("rag_get_file_list", new JsonObject { ["id"] = kb, ["type"] = "0", ["pageIndex"] = 1 }))["itemList"]!.AsArray();
                if (parsed.Count > 0)
                {
                    return (kb, parsed[0]!);
                }
            }
        }

        // Asks a question and returns the streamed answer's text and its completed (last) part.
        private static (string text, JsonNode last) Answer(string kb, string sessionId, string question)
        {
            // Chosen here so this answer's pushes can be picked out by data.id.
            string ansId = Guid.NewGuid().ToString();
            long id = Send("rag_submit_ai_question", new JsonObject { ["id"] = kb, ["isThinking"] = false, ["queryWord"] = question,
                ["sessionId"] = sessionId, ["queId"] = Guid.NewGuid().ToString(), ["ansId"] = ansId, ["isReQues"] = false });
            // The request id is answered twice: first with status 1, then with code 0. Each Data
            // call takes one.
            Assert.Equal(1, (int)Data(id)["data"]!["status"]!);
            Assert.Equal(0, (int)Data(id)["code"]!);
            var text = new StringBuilder();
            JsonNode part;
            do
            {
                part = Push("mdTxtRes", p => (string?)p["data"]!["id"] == ansId)["data"]!;
                text.Append((string)part["content"]!);
            }
            while ((int)part["status"]! != 3);
            return (text.ToString(), part);
        }

        [Fact]
        public void AddedTextFileIsParsedIntoTheKnowledgeBase()
        {
            var (kb, file) = KnowledgeBase("The keeper counts seventeen gulls every morning.");

            Assert.Equal(kb, (string)file["name"]!);
            // The listed file reports no error code.
            Assert.Equal("", (string)file["failErrorCode"]!);

            // A picked file's size is sent whole, past 2 GB too.
            string big = Path.Combine(Environment.GetEnvironmentVariable("XIAOAI_RAG_ROOT")!, "big.bin");
            using (var stream = File.Create(big))
            {
                // 3L << 30 is 3,221,225,472 bytes, past int.MaxValue (2,147,483,647). SetLength
                // writes no data.
                stream.SetLength(3L << 30);
            }
            Assert.Equal(3L << 30, xiaoai::RennoRen.Helper.MainHelper.GetFileSize(big));
            File.Delete(big);

            // A web page is kept as a document of the knowledge base: in the add reply and the file list.
            string url = "http://127.0.0.1:9/gulls.html";
            var page = new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["name"] = url, ["format"] = "html" };
            var added = Data(Send("rag_add_url_to_knowledgebase", new JsonObject { ["id"] = kb, ["itemList"] = new JsonArray(page) }));
            Assert.Equal(url, (string)added["itemList"]![0]!["path"]!);
            var listed = Data(Send("rag_get_file_list", new JsonObject { ["id"] = kb, ["type"] = "1" }))["itemList"]!.AsArray();
            Assert.Contains(listed, f => (string?)f!["path"] == url);

            // An unknown knowledge base is answered with the engine's error.
            string unknown = Guid.NewGuid().ToString();
            // DeepClone because the parsed file node already has a parent array, and a JsonNode
            // can hold only one parent.
            Assert.NotEqual(0, (int)Data(Send("rag_add_file_to_knowledgebase", new JsonObject { ["id"] = unknown, ["itemList"] = new JsonArray(file.DeepClone()) }))["code"]!);
            Assert.NotEqual(0, (int)Data(Send("rag_get_file_list", new JsonObject { ["id"] = unknown, ["type"] = "0", ["pageIndex"] = 1 }))["code"]!);
        }

        [Fact]
        public void QuestionIsAnsweredFromTheFileWithACitation()
        {
            // Two paragraphs, so the citation must single out the second one without the heading.
            var (kb, file) = KnowledgeBase("Lighthouse log.\n\nThe keeper counts seventeen gulls every morning.");

            var (text, last) = Answer(kb, "s1", "How many gulls does the keeper count?");

            Assert.Contains("The keeper counts seventeen gulls every morning.", text);
            Assert.Equal((string)file["path"]!, (string)last["searchFileList"]![0]!["path"]!);
            Assert.Equal("The keeper counts seventeen gulls every morning.", (string)last["citations"]![0]!["content"]!);

            // An engine part that ends the thinking and begins the answer: the answer's start reaches the next part.
            var ui = xiaoai::RennoRen.Helper.IocHelper.GetService<xiaoai::RennoRen.Services.UI.Interface.IRagUIService>();
            string ansId = Guid.NewGuid().ToString();
            // The last part cites a file whose path holds a '#'.
            var cited = new AIRagCLR.CSCitationsInfo { url = "/logs/log#2.txt", kuid = "k2", text = "Seventeen gulls." };
            // "<think>" opens in part one and closes inside part two. Thinking is "Counting" +
            // "the gulls." and the answer is "" + "Seventeen " + "gulls.".
            foreach (var (content, status) in new[] { ("<think>Counting", AIRagCLR.CSQuestionStatus.QS_STREAMING),
                ("the gulls.</think>Seventeen ", AIRagCLR.CSQuestionStatus.QS_STREAMING), ("gulls.", AIRagCLR.CSQuestionStatus.QS_COMPLETED) })
            {
                ((AIRagCLR.IRagUICLRWrapper)ui).OnAnswerMsg(new AIRagCLR.CSAnswerRes { id = ansId, session_id = "s1", ans_content = content, status = status,
                    citations = status == AIRagCLR.CSQuestionStatus.QS_COMPLETED ? new() { cited } : new() });
            }
            // One push per engine part, taken in the order they were sent.
            var parts = Enumerable.Range(0, 3).Select(_ => Push("mdTxtRes", p => (string?)p["data"]!["id"] == ansId)["data"]!).ToList();
            Assert.Equal("Countingthe gulls.", string.Concat(parts.Select(p => (string)p["thinkingContent"]!)));
            Assert.Equal("Seventeen gulls.", string.Concat(parts.Select(p => (string)p["content"]!)));
            Assert.Equal(cited.url, (string)parts[2]["searchFileList"]![0]!["path"]!);
            // Citations are numbered from 1.
            Assert.Equal(1, (int)parts[2]["citations"]![0]!["order"]!);
        }

        [Fact]
        public void SessionContextAfterAQuestionReachesTheRequest()
        {
            var (kb, _) = KnowledgeBase("The keeper counts seventeen gulls every morning.");
            // The session is created before the question is asked in it.
            Data(Send("rag_create_new_session", new JsonObject { ["id"] = kb, ["sessionId"] = "s2" }));
            var (text, _) = Answer(kb, "s2", "How many gulls?");

            var items = Data(Send("rag_get_session_context", new JsonObject { ["id"] = kb, ["pageIndex"] = 1 }))["itemList"]!.AsArray();

            // Three entries: one of role 2 first, then the question (0) and the full streamed
            // answer (1).
            Assert.Equal(new[] { 2, 0, 1 }, items.Select(i => (int)i!["role"]!));
            Assert.Equal("How many gulls?", (string)items[1]!["content"]!);
            Assert.Equal(text, (string)items[2]!["content"]!);

            Assert.Equal(0, (int)Data(Send("rag_delete_all_session", new JsonObject { ["id"] = kb }))["code"]!);
            var after = Data(Send("rag_get_session_context", new JsonObject { ["id"] = kb, ["pageIndex"] = 1 }));
            // Once the sessions are deleted, a missing itemList counts the same as an empty one.
            Assert.Empty(after["itemList"]?.AsArray() ?? new JsonArray());
        }

        [Fact]
        public void FrameLearnsTheSignedInAccountAndTheReadyServiceOnceLoaded()
        {
            // Signs in through the main page and waits for its reply; the frame is then pushed the
            // account.
            XiaoaiHost.Page.Posts.Next(XiaoaiHost.Send("request_login_info", new JsonObject()));
            Push("accountLogin", p => (bool)p["data"]!["isLogin"]!);

            // Its reply is not read. The state push on id 0 is what is checked.
            Send("xiaoai.rag.common", new JsonObject());

            var ready = Push("syncServiceState", p => (string?)p["data"]!["service_state"] == "0");
            Assert.Equal("success", (string)ready["data"]!["message"]!);
        }
    }
}

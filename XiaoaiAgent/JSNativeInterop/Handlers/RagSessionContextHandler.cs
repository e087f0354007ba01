/*
 * Converts stored chat history into the item list the web page displays. The input is a JSON array
 * of strings. Each string is a ChatRecord, and that record's AnswerJson and QuestionJson fields
 * are themselves JSON text, so three levels of deserialization take place. Records marked is_new
 * become one placeholder item; the others become a question item followed by an answer item. The
 * items are wrapped with the record's KBID in a response addressed to msgid, and an empty string
 * comes back when the array is empty or parsing throws.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using RennoRen.Helper;

namespace XiaoaiAgent.JSNativeInterop.Handlers
{
    /// <summary>
    /// Outer history entry; AnswerJson and QuestionJson carry nested JSON strings that are decoded
    /// into AnswerDetail and QuestionDetail.
    /// </summary>
    public class ChatRecord
    {
        [System.Text.Json.Serialization.JsonPropertyName("AccountID")]
        public string? AccountID { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("AnswerJson")]
        public string? AnswerJson { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("KBID")]
        public string? KBID { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("QuestionJson")]
        public string? QuestionJson { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("SUID")]
        public int SUID { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("SessionID")]
        public string? SessionID { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("TimeStamp")]
        public long TimeStamp { get; set; }
    }

    /// <summary>
    /// Decoded form of ChatRecord.AnswerJson; only AnswerId and AnswerContent are copied into the
    /// output items.
    /// </summary>
    public class AnswerDetail
    {
        [System.Text.Json.Serialization.JsonPropertyName("answer_content")]
        public string? AnswerContent { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("answer_id")]
        public string? AnswerId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("citations")]
        public List<object>? Citations { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("kb_id")]
        public string? KbId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("msg_id")]
        public int MsgId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("session_id")]
        public string? SessionId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("status")]
        public int Status { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("timestamp")]
        public long TimeStamp { get; set; }
    }


    /// <summary>
    /// Decoded form of ChatRecord.QuestionJson; IsNew and Thinking decide which items are built,
    /// and TimeStamp supplies the timestamp of every item made from the record.
    /// </summary>
    public class QuestionDetail
    {
        [System.Text.Json.Serialization.JsonPropertyName("answer_id")]
        public string? AnswerId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("is_new")]
        public bool IsNew { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("kb_id")]
        public string? KbId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("msg_id")]
        public int MsgId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("question_data")]
        public string? QuestionData { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("question_id")]
        public string? QuestionId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("session_id")]
        public string? SessionId { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("submit_type")]
        public int SubmitType { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("thinking")]
        public int Thinking { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("timestamp")]
        public long TimeStamp { get; set; }
    }

    internal class RagSessionContextHandler
    {
        /// <summary>
        /// msgid is echoed into the response so the page can match it to its request; the result is
        /// "" on any failure, otherwise the full response text.
        /// </summary>
        public static string HandleSessionContext(long msgid, string sessionContext)
        {
            string res = "";
            try
            {
                // Case-insensitive matching lets keys such as "accountid" or "kb_ID" still bind to
                // the declared property names.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    WriteIndented = true
                };

                // The top level must be an array of strings; an array of objects makes Deserialize
                // throw, which the catch below turns into "".
                var chatRecordJsons = JsonSerializer.Deserialize<List<string>>(sessionContext, options);
                if (chatRecordJsons == null || chatRecordJsons.Count == 0)
                {
                    Console.WriteLine("JSON数组为空，解析失败");
                    return "";
                }


                var itemList = new JsonArray();
                // Declared outside the loop so that after it ends it holds the last record, whose
                // KBID becomes the response id.
                ChatRecord? chatRecord = null;
                foreach (var chatRecordJson in chatRecordJsons)
                {
                    // Null entries in the array are skipped and add no items.
                    if (chatRecordJson != null)
                    {
                        chatRecord = JsonSerializer.Deserialize<ChatRecord>(chatRecordJson, options);

                        AnswerDetail? answerDetail = null;
                        if (chatRecord?.AnswerJson != null)
                        {
                            answerDetail = JsonSerializer.Deserialize<AnswerDetail>(chatRecord.AnswerJson, options);
                        }

                        QuestionDetail? questionDetail = null;
                        if (chatRecord?.QuestionJson != null)
                        {
                            questionDetail = JsonSerializer.Deserialize<QuestionDetail>(chatRecord.QuestionJson, options);
                        }

                        // A new-session record yields one item with role 2, empty id and content,
                        // and the question's timestamp.
                        if (questionDetail!.IsNew)
                        {
                            JsonObject item = new JsonObject
                            {
                                ["id"] = "",
                                ["sessionId"] = chatRecord.SessionID,
                                ["role"] = 2,
                                ["content"] = "",
                                ["status"] = 3,
                                ["thinkingContent"] = "",
                                ["citations"] = new JsonArray(),
                                ["timestamp"] = questionDetail.TimeStamp,
                                ["searchResultCount"] = 0,
                                ["searchFileList"] = new JsonArray(),
                            };
                            itemList.Add(item);
                        }
                        else
                        {
                            // Ordinary record: a role 0 item carrying the question text and
                            // question_id, then a role 1 answer item, so two records produce four
                            // items in order.
                            JsonObject item = new JsonObject
                            {
                                ["id"] = questionDetail.QuestionId,
                                ["sessionId"] = chatRecord.SessionID,
                                ["role"] = 0,
                                ["content"] = questionDetail.QuestionData,
                                ["status"] = 3,
                                ["thinkingContent"] = "",
                                ["citations"] = new JsonArray(),
                                ["timestamp"] = questionDetail.TimeStamp,
                                ["searchResultCount"] = 0,
                                ["searchFileList"] = new JsonArray(),
                            };
                            itemList.Add(item);

                            // Only id, sessionId, role and status are set here; the content fields
                            // depend on Thinking below.
                            JsonObject answerItem = new JsonObject
                            {
                                ["id"] = answerDetail.AnswerId,
                                ["sessionId"] = chatRecord.SessionID,
                                ["role"] = 1,
                                ["status"] = 3,
                            };
                            
                            // Thinking 0 gives content only; 1 copies AnswerContent into both
                            // fields; any other value leaves both keys absent from the answer
                            // item.
                            if (questionDetail.Thinking== 0)//默认不深度思考，返回的数据中就会存在content，不存在thinkingContent
                            {
                                answerItem["content"] = answerDetail.AnswerContent;
                                answerItem["thinkingContent"] = "";
                            }
                            else if (questionDetail.Thinking == 1)//深度思考可能存在content，也可能存在thinkingContent
                            {
                                answerItem["content"] = answerDetail.AnswerContent;
                                answerItem["thinkingContent"] = answerDetail.AnswerContent;
                            }

                            // These keys are added after the content keys, so they follow them in
                            // the serialized object.
                            answerItem["citations"] = new JsonArray();
                            answerItem["timestamp"] = questionDetail.TimeStamp;
                            answerItem["searchResultCount"] = 0;
                            answerItem["searchFileList"] = new JsonArray();
                            itemList.Add(answerItem);
                        }
                    }
                }

                // Success envelope: code 0, message "success" and pageIndex always 0, whatever the
                // number of records.
                JsonObject json = new JsonObject
                {
                    ["code"] = 0,
                    ["itemList"] = itemList,
                    ["id"] = chatRecord!.KBID,
                    ["pageIndex"] = 0,
                    ["message"] = "success",
                };
                res = JsonHelper.GenerateJsResponseJsonText(msgid, json);
            }
            catch (Exception e)
            {
                // Any exception, including a malformed nested JSON string, is only written to the
                // console and leaves res as "".
                Console.WriteLine("解析失败：" + e.Message);
            }

            return res;
        }
    }
}

// Stand-in for AivsInteractionClrWrapper (the client of Xiaomi's voice cloud, AIVS). The cloud
// cannot be reached here, so this is a plain stand-in: every request is answered on the registered
// AivsInteractionUICLRWrapper, asynchronously, with instructions built from the request itself
// (the query text comes back in a Template.Toast, then Dialog.Finish ends the dialog); TTS gives a
// locally made silent WAV, served by HandGetTtsDataByUrl; there is no microphone and no sign-in, so
// speech recognition ends with an empty result and getAuthorization is "".
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace AivsInteractionClrWrapper
{
    // The page sends the engine's numeric request type; no speech engine here, so no value is named.
    public enum RequestType
    {
    }

    public class ActionResult
    {
        public int target_code;
        public string target_out;
        public int action_code;
    }

    public interface AivsInteractionUICLRWrapper
    {
        void OnAivsInstruction(string instruction);
        void OnAivsTtsDataUrl(string url);
        void OnAivsErrorInfo(string error_info);
        void OnSetAivsConfigState(bool success, long id);
        void OnActionsState(ActionResult actionResult, long id);
        void OnGetDdfidInfo(List<long> ddfids, long id);
        void OnDdfidInfoChanged(List<long> ddfids);
        void OnAudioBarChanged(List<double> audioBars);
    }

    public class AivsInteractionBusinessCLRWrapper
    {
        private const string kTtsUrlPrefix = "http://aivs/tts/path/";
        private const int kTtsSampleRate = 16000;
        private const int kTtsMillisecondsPerChar = 200;
        private static readonly AivsInteractionBusinessCLRWrapper instance_ = new();
        private readonly object lock_ = new();
        private readonly Dictionary<string, byte[]> ttsFiles_ = new();
        private AivsInteractionUICLRWrapper ui_;
        private bool recording_;
        private int env_;

        public static AivsInteractionBusinessCLRWrapper GetInstance() => instance_;

        public void SetAivsInteractionUICLRWrapperPtr(AivsInteractionUICLRWrapper ui)
        {
            lock (lock_)
            {
                ui_ = ui;
            }
        }

        public bool HandStartRecordWorker()
        {
            lock (lock_)
            {
                if (recording_)
                {
                    return false;
                }
                recording_ = true;
                return true;
            }
        }

        public bool HandStopRecordWorker()
        {
            lock (lock_)
            {
                bool wasRecording = recording_;
                recording_ = false;
                return wasRecording;
            }
        }

        public bool HandPostAivsRequestNlp(string query)
        {
            string dialogId = NewId();
            Notify(ui =>
            {
                ui.OnAivsInstruction(Instruction("Template", "Toast", dialogId, new JsonObject { ["text"] = query }));
                ui.OnAivsInstruction(Instruction("Dialog", "Finish", dialogId, new JsonObject()));
            });
            return true;
        }

        public bool HandPostAivsRequestNlpTts(string query)
        {
            string dialogId = NewId();
            string url = MakeSilentSpeech(query);
            Notify(ui =>
            {
                ui.OnAivsInstruction(Instruction("Template", "Toast", dialogId, new JsonObject { ["text"] = query }));
                ui.OnAivsInstruction(Instruction("SpeechSynthesizer", "Speak", dialogId, new JsonObject { ["text"] = query, ["url"] = url }));
                ui.OnAivsTtsDataUrl(url);
                ui.OnAivsInstruction(Instruction("Dialog", "Finish", dialogId, new JsonObject()));
            });
            return true;
        }

        public bool HandPostAivsRequestTts(string query)
        {
            string url = MakeSilentSpeech(query);
            Notify(ui => ui.OnAivsTtsDataUrl(url));
            return true;
        }

        public bool HandPostAivsRequestBeginAsr(RequestType type, bool autoVad, string mode, string deviceMode)
        {
            return true;
        }

        // The recorder has no microphone behind it: recognition ends with an empty final result.
        public void HandlPostAivsRequestAsrData()
        {
            string dialogId = NewId();
            Notify(ui =>
            {
                var payload = new JsonObject
                {
                    ["is_final"] = true,
                    ["results"] = new JsonArray { new JsonObject { ["text"] = "" } },
                };
                ui.OnAivsInstruction(Instruction("SpeechRecognizer", "RecognizeResult", dialogId, payload));
                ui.OnAivsInstruction(Instruction("Dialog", "Finish", dialogId, new JsonObject()));
            });
        }

        public bool HandPostAivsRequestEvent(string evt)
        {
            string dialogId = NewId();
            Notify(ui => ui.OnAivsInstruction(Instruction("Dialog", "Finish", dialogId, new JsonObject { ["event"] = evt })));
            return true;
        }

        // Answers are sent at once, so there is nothing left to interrupt.
        public void HandPostAivsRequestInterrupt()
        {
        }

        public void HandPostAivsRequestInterruptEvent(string eventId)
        {
        }

        public void HandSetAivsConfig(string configJson, long msgId)
        {
            bool success = false;
            try
            {
                var config = JsonNode.Parse(configJson) as JsonObject;
                if (config != null)
                {
                    if (config.TryGetPropertyValue("env", out var env) && env != null && int.TryParse(env.ToString(), out int value))
                    {
                        lock (lock_)
                        {
                            env_ = value;
                        }
                    }
                    success = true;
                }
            }
            catch (Exception)
            {
            }
            Notify(ui => ui.OnSetAivsConfigState(success, msgId));
        }

        public int GetAivsConfigEnvValue()
        {
            lock (lock_)
            {
                return env_;
            }
        }

        // The actions name targets of the cloud (other devices): plain, each well-formed request is
        // reported done, a malformed one failed.
        public void HandActions(string actionsJson, long msgId)
        {
            int code = -1;
            try
            {
                code = JsonNode.Parse(actionsJson) != null ? 0 : -1;
            }
            catch (Exception)
            {
            }
            var result = new ActionResult { target_code = code, target_out = "", action_code = code };
            Notify(ui => ui.OnActionsState(result, msgId));
        }

        // No devices of the account are known here.
        public void HandGetDdfidInfo(long msgId)
        {
            Notify(ui => ui.OnGetDdfidInfo(new List<long>(), msgId));
        }

        // No account is signed in to the voice cloud here.
        public string getAuthorization()
        {
            return "";
        }

        public MemoryStream HandGetTtsDataByUrl(string fileName)
        {
            lock (lock_)
            {
                return ttsFiles_.TryGetValue(fileName, out var data) ? new MemoryStream(data, false) : new MemoryStream();
            }
        }

        // A 16-bit mono PCM WAV of silence, as long as reading the text would take.
        private string MakeSilentSpeech(string text)
        {
            int samples = kTtsSampleRate / 1000 * kTtsMillisecondsPerChar * Math.Max(1, text?.Length ?? 0);
            int dataBytes = samples * 2;
            var wav = new MemoryStream(44 + dataBytes);
            using (var writer = new BinaryWriter(wav, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataBytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(kTtsSampleRate);
                writer.Write(kTtsSampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataBytes);
                writer.Write(new byte[dataBytes]);
            }
            string fileName = NewId() + ".wav";
            lock (lock_)
            {
                ttsFiles_[fileName] = wav.ToArray();
            }
            return kTtsUrlPrefix + fileName;
        }

        private static string Instruction(string ns, string name, string dialogId, JsonObject payload)
        {
            var instruction = new JsonObject
            {
                ["header"] = new JsonObject
                {
                    ["namespace"] = ns,
                    ["name"] = name,
                    ["id"] = NewId(),
                    ["dialog_id"] = dialogId,
                },
                ["payload"] = payload,
            };
            return instruction.ToJsonString();
        }

        private static string NewId() => Guid.NewGuid().ToString("N");

        private void Notify(Action<AivsInteractionUICLRWrapper> call)
        {
            AivsInteractionUICLRWrapper ui;
            lock (lock_)
            {
                ui = ui_;
            }
            if (ui != null)
            {
                Task.Run(() => call(ui));
            }
        }
    }
}

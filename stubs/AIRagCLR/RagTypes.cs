// Stand-in for the types of the native knowledge-base (RAG) engine that AIRagCLR's managed types name
// but do not declare. The engine itself is not part of this repository.
namespace AIRagCLR
{
    public class KBInfo
    {
        public string id;
        public string name;
        public string format;
        public string path;
        public string kbid;
        public ParseStatus status;
        public long createtime;
        public FileType filetype;
        public int filenum;
    }

    public struct KbCount
    {
        public string id;
        public long count;
    }

    public struct ErrorInfo
    {
        public int code;
        public string message;
    }

    public struct CSCitationsInfo
    {
        public string url;
        public string kuid;
        public string text;
    }
}

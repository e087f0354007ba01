using CommandLine;

namespace RennoRen.Helper
{
    public struct CommandArgs
    {
        public bool ActivateService;//是否启动指定服务
        public int Startup;

        public string SearchQuery;
        public string SearchCondition;

        /// <summary>
        /// Runs only for new CommandArgs(); default(CommandArgs) skips it and leaves the strings
        /// null.
        /// </summary>
        public CommandArgs()
        {
            ActivateService = false;
            Startup = 0;
            SearchQuery = "";
            SearchCondition = "";
        }
    }

    /// <summary>
    /// Each property maps to a --name switch. An omitted switch leaves false, null or 0.
    /// </summary>
    public class Options
    {

        // 激活Serivce服务
        [Option("activate_service", Required = false, HelpText = "activate service")]
        public bool ActivateService { get; set; }

        // 自然语言查找
        [Option("nl_search", Required = false, HelpText = "nl_search")]
        public string NlSearchCmd { get; set; }

        // 查看文件
        [Option("search_file", Required = false, HelpText = "search_file")]
        public string SearchFileCmd { get; set; }

        [Option("startup", Required = false, HelpText = "startup")]
        public int StartupCmd { get; set; }

    }
}

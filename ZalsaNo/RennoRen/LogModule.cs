/*
 * Shared constants as static readonly fields: log tags, app names and numeric IDs, lists of model
 * IDs and PC model codes that gate features, and uppercase action keywords. The lists are single
 * mutable List<string> instances, so a change any code makes to one is seen by every reader.
 */
using System.Collections.Generic;

namespace RennoRen
{
    public class LogConsts
    {
        /// <summary>
        /// These tags label log entries by area, so the same tag string should be used wherever
        /// that area logs.
        /// </summary>
        public static readonly string AppTag = "App";
        public static readonly string ExceptionTag = "Exception";
        public static readonly string WindowModule = "Window";
        public static readonly string AIVSModule = "AIVS";
        public static readonly string JSLog = "JSLog";
        public static readonly string Common = "Common";
        public static readonly string Search = "Search";
    }

    public class AppConsts
    {
        public static readonly string AppName = "XiaoaiAgent";

        public static readonly string SearchAppName = "ZalsaNo";

        public static readonly string ExeFileNameOfXiaoaiAgent = "XiaoaiAgent.exe";

        /// <summary>
        /// The app IDs here are numbers, while the model app IDs below are strings, so the two
        /// groups compare against different types.
        /// </summary>
        public static readonly long PCMgrAppID = 35;

        public static readonly long AppID = 40;

        public static readonly long AIServiceAppID = 41;

        public static readonly long AISpaceAppID = 43;

        public static readonly string AiModelSearchAppId = "2001";

        public static readonly string AiModelLLMAppId = "2003";

        public static readonly string AiModelVLMAppId = "2004";

        public static readonly string AiSpaceSetUpAppId = "2005";

        /// <summary>
        /// Static field initializers run in declaration order, so the four ID fields above must
        /// stay declared before this list. Moving the list above them would fill it with nulls. The
        /// set-up ID comes first in the list.
        /// </summary>
        public static readonly List<string> AiModelsAppIdList = new List<string>() { AiSpaceSetUpAppId, AiModelSearchAppId, AiModelLLMAppId, AiModelVLMAppId };

        /// <summary>
        /// This list is the first list minus the LLM and VLM IDs, leaving the set-up and search
        /// IDs.
        /// </summary>
        public static readonly List<string> AiModelsAppIdListWithoutKnowledgeBase = new List<string>() { AiSpaceSetUpAppId, AiModelSearchAppId };

        /// <summary>
        /// Model support is decided by exact string membership. For example, TM2427 is in the note
        /// and AI search lists but not in this knowledge base list, and TM2429 appears only in the
        /// note list.
        /// </summary>
        public static readonly List<string> PcModelListSupportKnowledgeBase = new List<string>() { "TM2424", "TM2425", "TM2426", "TM2431", "TM2432" };

        public static readonly List<string> PcModelListSupportXiaomiNote = new List<string>() { "TM2424", "TM2425", "TM2426", "TM2427", "TM2428", "TM2429", "TM2430", "TM2431", "TM2432" };

        public static readonly List<string> PcModelListSupportAISearch = new List<string>() { "TM2424", "TM2425", "TM2426", "TM2427", "TM2428", "TM2431", "TM2432" };

        /// <summary>
        /// This list starts empty, so a Contains check against it is false for every model unless
        /// some code adds entries.
        /// </summary>
        public static readonly List<string> PcModelListSupportSearch = new List<string>();
    }

    public class SysActionConsts
    {
        /// <summary>
        /// Each action gets its own uppercase keyword, so two actions never share a value.
        /// </summary>
        public static readonly string SysActionPCSleep = "SLEEP";

        public static readonly string SysActionPCHibernate = "HIBERNATE";

        public static readonly string SysActionPCReboot = "REBOOT";

        public static readonly string SysActionPCShutdown = "SHUTDOWN";
    }

    public class PptActionConsts
    {
        /// <summary>
        /// The PPT actions START_PPT and CLOSE_PPT are separate from the app open and close
        /// keywords below.
        /// </summary>
        public static readonly string PptActionStartPpt = "START_PPT";

        public static readonly string PptActionClosePpt = "CLOSE_PPT";
    }

    public class OperateAppActionConsts
    {
        public static readonly string OperateAppActionOpen = "OPEN";

        public static readonly string OperateAppActionClose = "CLOSE";
    }

    public class PlayBackControllerActionConsts
    {
        /// <summary>
        /// The playback keywords cover play, continue, stop, pause, previous, next and adding an
        /// item.
        /// </summary>
        public static readonly string PlayBackControllerActionPlay = "PLAY";

        public static readonly string PlayBackControllerActionContinuePlaying = "CONTINUE_PLAYING";

        public static readonly string PlayBackControllerActionStop = "STOP";

        public static readonly string PlayBackControllerActionPause = "PAUSE";

        public static readonly string PlayBackControllerActionPrev = "PREV";

        public static readonly string PlayBackControllerActionNext = "NEXT";

        public static readonly string PlayBackControllerActionAddItem = "ADD_ITEM";
    }
}

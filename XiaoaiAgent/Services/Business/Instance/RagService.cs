/*
 * Thin pass-through from the RAG service interface to the RagBusinessCLRWrapper singleton. Each
 * method hands its request object unchanged to the wrapper and returns nothing to the caller.
 */
using System.Windows.Threading;
using RennoRen.Helper;
using XiaoaiAgent.Services.Business.Interface;
using XiaoaiAgentCLR;
using RennoRen;
using RennoRen.Services.Business.Interface;
using AIRagCLR;

namespace XiaoaiAgent.Services.Business.Instance
{
    internal class RagService : IRagService
    {
        /// <summary>
        /// Dispatcher.CurrentDispatcher belongs to whichever thread constructs the service, which
        /// need not be the UI thread.
        /// </summary>
        protected Dispatcher dispatcher;

        public RagService()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }
        public void RagOperation(CSRagOperationReq req)
        {
            RagBusinessCLRWrapper.GetInstance().RagOperation(req);
        }
        public void PauseKnowledgebase(CSPauseKnowledgebaseReq req)
        {
            // Pausing a knowledge base is forwarded to the wrapper's OnRagParseStatus with the
            // pause request as it is.
            RagBusinessCLRWrapper.GetInstance().OnRagParseStatus(req);
        }
        public void SubmitAiQuestion(CSSubmitAiQuestionReq req)
        {
            RagBusinessCLRWrapper.GetInstance().SubmitAiQuestion(req);
        }
        public void CopyRespond(CSCopyRespondReq req)
        {
            RagBusinessCLRWrapper.GetInstance().CopyRespond(req);
        }
        public void SessionOperator(CSRagSessionOperatorReq req)
        {
            RagBusinessCLRWrapper.GetInstance().SessionOperator(req);
        }
        public void StopSession(CSStopSessionReq req)
        {
            RagBusinessCLRWrapper.GetInstance().StopSession(req);
        }
        public void GetKbDataSize(CSGetKbDataSizeReq req)
        {   
            RagBusinessCLRWrapper.GetInstance().GetKbDataSize(req);
        }
    }
}

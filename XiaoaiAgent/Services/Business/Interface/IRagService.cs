/*
 * Each of the seven Rag calls takes one CS request object and returns void, covering
 * knowledge-base operations, questions, sessions and data size.
 */
using AIRagCLR;

namespace XiaoaiAgent.Services.Business.Interface
{
    public interface IRagService
    {
        void RagOperation(CSRagOperationReq req);
        void PauseKnowledgebase(CSPauseKnowledgebaseReq req);
        void SubmitAiQuestion(CSSubmitAiQuestionReq req);
        void CopyRespond(CSCopyRespondReq req);
        void SessionOperator(CSRagSessionOperatorReq req);
        void StopSession(CSStopSessionReq req);
        void GetKbDataSize(CSGetKbDataSizeReq req);
    }
}

/*
 * Prepare, Start and Query each carry a request id while Cancel does not, and every call returns
 * void.
 */
using AISearchCLR;

namespace XiaoaiAgent.Services.Business.Interface
{
    internal interface IMigrationService
    {
        void Prepare(CsMigrationPrepareReq req, long requestId);
        void Start(CsMigrationStartReq req, long requestId);
        void Cancel(CsMigrationCancelReq req);
        void Query(CsMigrationQueryReq req, long requestId);
    };
}

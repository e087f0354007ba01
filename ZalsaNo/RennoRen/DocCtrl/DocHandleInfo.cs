/*
 * Holds a document operation object and a flag that starts false.
 */
namespace RennoRen.DocCtrl
{

    class DocHandleInfo
    {
        public IDocOperation pDocOperation;
        public bool bInitNormalFlag;
           
        public DocHandleInfo()
        {
            bInitNormalFlag = false;
        }
    };

}

/*
 * A drug business class that only passes the session to its base class and declares no members of
 * its own.
 */
using ZYHISBLLComm;
using ZYHISModel;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 药品业务
    /// </summary>
    public class DrugBL : AbstractBLL
    {
        public DrugBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }
    }
}

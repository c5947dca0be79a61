/*
 * Hands out DispenseBL through its AbstractDispenseBL base type.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 药品公共业务类工厂
    /// </summary>
    public static class ClassFactoryForDrugComm
    {
        public static AbstractDispenseBL GetDispenseBL(ITransfer transfer, HISDataObj hisDataObj)
        {
            return new DispenseBL(transfer, hisDataObj);
        }
    }
}

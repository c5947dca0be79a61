using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊收款的挂号记录
    /// </summary>
    public class RegisterBL : AbstractBLL, IRegisterBL
    {
        public RegisterBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public bool AddNewRegister(ParamSaveRegisterInfo paramSaveRegisterInfo)
        {
            return GetDALInstance<IRegisterDAL>().InsertRegister(paramSaveRegisterInfo.RegisterInfo);
        }
    }
}

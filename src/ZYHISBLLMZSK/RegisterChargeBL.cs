using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLMZSK
{
    public class RegisterChargeBL : AbstractBLL, IRegisterChargeBL
    {
        public RegisterChargeBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public RegisterChargeBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public string GetRegisterChargeBaseAfterPreferential(ParamGetRegisterCharge paramGetRegisterCharge)
        {
            RegisterInfo register = paramGetRegisterCharge.RegisterInfo;
            DataRow[] rows = GetDALInstance<IRegisterClassDAL>().SelectRegisterClass("0").Tables[0].Select("REGISTER_CLASS_ID = " + register.RegisterClassId);
            if (rows.Length == 0)
            {
                return "0|挂号类别" + register.RegisterClassId + "不存在或已作废";
            }
            return "1|" + rows[0][register.IsFirst ? "PRICE_FIRST" : "PRICE_SECOND"];
        }
    }
}

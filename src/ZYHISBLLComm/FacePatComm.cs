using System;
using System.Data;
using ZYHISDAL.Bed;
using ZYHISDAL.Charge;
using ZYHISDAL.In;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 患者公共查询
    /// </summary>
    public class FacePatComm : AbstractBLL
    {
        public FacePatComm(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FacePatComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按ID取有效的门诊患者（带性别名称），没有时为 null
        /// </summary>
        public OutPAT GetSingleOutPATById(decimal outPatId)
        {
            return GetDALInstance<ZYHISDAL.Out.IOutPatDAL>().SelectOutPat(outPatId, 0);
        }

        /// <summary>
        /// 按入院ID、在院状态取住院患者信息
        /// </summary>
        public DataSet InPatInfoQueryByPatInHosId(string patInHosId, string patInStatus)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatInfoByPatInHosId(Convert.ToDecimal(patInHosId), Convert.ToInt32(patInStatus));
        }

        /// <summary>
        /// 按住院号（已加单引号、逗号连起）、在院状态取住院患者信息
        /// </summary>
        public DataSet InPatInfoQueryByPatInHosCode(string patInHosCodes, string patInStatus)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatInfoByPatInHosCodes(patInHosCodes, Convert.ToInt32(patInStatus));
        }

        /// <summary>
        /// 按入院ID取入院记录，没有时为 null
        /// </summary>
        public PatInHospital GetPatInHospital(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHospital(patInHosId);
        }

        /// <summary>
        /// 按卡号、卡类型取正常卡，没有时为 null
        /// </summary>
        public OutCards GetOutCards(string outCardNo, int cardType)
        {
            return GetDALInstance<IOutCardsDAL>().SelectOutCards(outCardNo, cardType, 0);
        }

        /// <summary>
        /// 按住院号查住院病人基本信息
        /// </summary>
        public DataSet InPatInfoQuery(string patInHosCode)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInfo(patInHosCode, "", "0", "0", 0);
        }

        /// <summary>
        /// “[床号]床 姓名”
        /// </summary>
        public string GetInPatBedNoAndNameByHosId(decimal patInHosId)
        {
            PatInHospital pat = GetPatInHospital(patInHosId);
            Bed bed = pat == null ? null : GetDALInstance<IBedDAL>().SelectBedById(pat.BedId);
            return "[" + (bed == null ? "无" : bed.BedNo) + "]床 " + GetDALInstance<IInPatsDAL>().SelectInPatNameByHosId(patInHosId);
        }

        /// <summary>
        /// 按费用记录重算患者费用合计（预交金余额 = 预交金合计 − 费用合计）
        /// </summary>
        public bool ModiInPatPrepayLeftById(decimal patInHosId)
        {
            return GetDALInstance<IChargeDAL>().UpdatePatInHosCostsByBills(patInHosId);
        }

        /// <summary>
        /// 患者某状态（"0" 在院）的婴儿
        /// </summary>
        public DataSet GetInPatsBabyDs(decimal patInHosId, string babyStatus)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatsBabyDs(patInHosId, babyStatus);
        }

        /// <summary>
        /// 住院扩展信息，没有时为 null
        /// </summary>
        public PatInHosExtended GetPatInHosExtended(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHosExtended(patInHosId);
        }

        /// <summary>
        /// 按入院ID取住院患者信息（出生日期、电话、床位、科室…）
        /// </summary>
        public DataSet GetInPatInfoById(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatInfoById(patInHosId);
        }

        public InPats GetInPats(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPats(inPatId);
        }

        /// <summary>
        /// 系统设置的预交金下限（按病区、费别，没有设置为 0）；有担保人时为 0
        /// </summary>
        public decimal GetPrepayLimitBySysConfig(ParamPrepayLimit param)
        {
            if (!string.IsNullOrEmpty(param.QuaranteeId))
            {
                return 0;
            }
            return System.Math.Max(0, GetDALInstance<IInPatsDAL>().SelectPrepayLimit(param.WardId, param.ChargeClassId));
        }
    }
}

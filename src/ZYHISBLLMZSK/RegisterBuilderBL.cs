using System;
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.DICT;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 挂号：挂号前检查、建挂号（收挂号费、占用号源）
    /// </summary>
    public class RegisterBuilderBL : AbstractBLL, IRegisterBuilderBL
    {
        public RegisterBuilderBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public RegisterBuilderBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 挂号类别须有效；患者当天未挂过该医生的号；医生当天有排班时已挂号数未到挂号限额
        /// </summary>
        public string RegistrationJurisdictionSP(decimal outPatId, string docId, int registerClassId, string deptId, string userSysId, ref string message)
        {
            DateTime today = hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow;
            if (GetDALInstance<IRegisterClassDAL>().SelectRegisterClass("0").Tables[0].Select("REGISTER_CLASS_ID = " + registerClassId).Length == 0)
            {
                message = "挂号类别" + registerClassId + "不存在或已作废";
                return "false";
            }
            if (GetDALInstance<IRegisterDAL>().SelectRegisterCount(outPatId, docId, today) > 0)
            {
                message = "患者当天已挂过该医生的号";
                return "false";
            }
            DataSet limits = GetDALInstance<IOutWatchScheduleDAL>().SelectRegisterInfoByDocId(docId, today.ToString("yyyy-MM-dd"));
            if (limits.Tables[0].Rows.Count > 0
                && Convert.ToInt32(limits.Tables[0].Rows[0]["HAVE_RESISTER_NUM"]) >= Convert.ToInt32(limits.Tables[0].Rows[0]["ALL_RESISTER_NUM"]))
            {
                message = "医生当天的号已挂满";
                return "false";
            }
            return "true";
        }
    }
}

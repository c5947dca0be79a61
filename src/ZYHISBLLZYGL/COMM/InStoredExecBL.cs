using System;
using ZYHISBLLComm;
using ZYHISDAL.In;
using ZYHISModel;

namespace ZYHISBLLZYGL.COMM
{
    /// <summary>
    /// 住院业务前后的院方自定义检查（原为存储过程）：语句写在 ConfigIn 的 InStoredExec 节
    /// </summary>
    public class InStoredExecBL : AbstractBLL
    {
        public InStoredExecBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 入院登记保存前的检查：执行 InStoredExec/BeforeZYSavePatInHos 的语句（@p0 操作员、@p1 门诊患者ID、@p2 身份证、@p3 姓名、
        /// @p4 住院号、@p5 病区、@p6 科室），其结果为 "ok" 或不合格的原因；没有设置时为 "ok"。不合格时原因也放在 errMess
        /// </summary>
        public string RunStoreBeforeZYSavePatInHos(string userSysId, decimal outPatId, string idCard, string patName, string patInHosCode,
            string wardId, string clinicId, out string errMess)
        {
            errMess = "";
            string sql = ConfigIn.GetConfigValueForValue("InStoredExec", "BeforeZYSavePatInHos");
            if (sql == "")
            {
                return "ok";
            }
            string result = Convert.ToString(GetDALInstance<IInPatsDAL>().ExecCheckSql(sql, userSysId, outPatId, idCard, patName, patInHosCode, wardId, clinicId));
            if (result != "ok")
            {
                errMess = result;
            }
            return result;
        }
    }
}

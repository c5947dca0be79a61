/*
 * Hooks that run around collection and registration. One clears the charge flag on registrations
 * after payment. The others run SQL text, supplied by the caller or read from ConfigMZSK, with
 * fixed positional parameters.
 */
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 收款后的处理
    /// </summary>
    public class OutStoredExecBL : AbstractBLL
    {
        public OutStoredExecBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 收款（发票 ID 逗号隔开）成功后：患者不再有未收临时收费的挂号置为已清费；每条语句各自生效
        /// </summary>
        public bool RunSPAfterCashSuccessWithoutTran(string invoiceIds, decimal outPatId, string operatorId)
        {
            return GetDALInstance<IRegisterDAL>().UpdateRegisterClearCharge(outPatId);
        }

        /// <summary>
        /// 收款前调整药房（原为存储过程）：执行设置的语句 sql（@p0 患者、@p1 工作站、@p2 收款员），返回改到的行数；语句出错时抛出
        /// </summary>
        public int RunChanePharmacyBeforeCash(string sql, decimal patId, int workStationId, string casherId)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().ExecChangePharmacySql(sql, patId, workStationId, casherId);
        }

        /// <summary>
        /// 挂号后的院方处理（原为存储过程）：执行 ConfigMZSK 的 OutStoredExec/AfterRegister 语句（@p0 患者ID、@p1 挂号ID、@p2 操作员、
        /// @p3 工作站、@p4 医保结算单号），其结果放在 message；没有设置时不做
        /// </summary>
        public bool RunStoreAfterRegister(decimal outPatId, decimal registerId, string userSysId, int workStationId, string netWorkBillNo, ref string message)
        {
            // An empty setting means no post-registration step is configured, and message is left
            // as the caller passed it.
            string sql = ConfigMZSK.GetConfigValueForValue("OutStoredExec", "AfterRegister");
            if (sql != "")
            {
                // Convert.ToString turns a null result into an empty string, so message is not
                // null after this line.
                message = System.Convert.ToString(GetDALInstance<IRegisterDAL>().ExecSql(sql, outPatId, registerId, userSysId, workStationId, netWorkBillNo));
            }
            // Returns true in both cases, so the result does not tell whether a statement ran;
            // read message instead.
            return true;
        }
    }
}

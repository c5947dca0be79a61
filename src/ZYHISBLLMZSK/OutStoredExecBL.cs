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
    }
}

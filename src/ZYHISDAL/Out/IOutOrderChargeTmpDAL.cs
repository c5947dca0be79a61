using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using System.Data;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊临时收费（OUT_ORDER_CHARGE_TMP）
    /// </summary>
    public interface IOutOrderChargeTmpDAL
    {
        /// <summary>
        /// 写入一条临时收费，返回其 AUTO_ID
        /// </summary>
        decimal InsertOutOrderChargeTmp(OutOrderChargeTmp chargeTmp);

        /// <summary>
        /// 患者某收费类型（ID1）的有效临时收费
        /// </summary>
        IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByPatId(decimal patId, decimal id1);

        /// <summary>
        /// 按 AUTO_ID 取临时收费，没有时为 null
        /// </summary>
        OutOrderChargeTmp SelectOutOrderChargeTmpById(decimal autoId);

        /// <summary>
        /// 删去已转为发票明细的临时收费
        /// </summary>
        bool DeleteOutOrderChargeTmpById(decimal autoId);

        /// <summary>
        /// 作废患者在院区的某收费类型（ID1）的临时收费；有删去的行为 true
        /// </summary>
        bool DeleteOutOrderChargeTmpsByPatId(decimal patId, string id1, string hospitalId);

        /// <summary>
        /// 作废患者在院区的指定（AUTO_ID 逗号分隔）临时收费；有删去的行为 true
        /// </summary>
        bool DeleteOutOrderChargeTmpsByPatId_ByAutoId(decimal patId, string autoIds, string hospitalId);

        /// <summary>
        /// 门诊医嘱明细（ORDER_ID 为 OUT_ORDER_ID，逗号分隔）转入的临时收费
        /// </summary>
        IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByOrderIds(string orderIds);

        /// <summary>
        /// 指定（AUTO_ID 逗号分隔）的临时收费；presCode 不为空时只取该处方的
        /// </summary>
        DataSet SelectOutOrderChargeTmpDs(string autoIds, string presCode);

        /// <summary>
        /// 患者有效的临时收费（带收费项目名），按处方号排
        /// </summary>
        DataSet SelectOutOrderChargeTempForGarneVel(decimal patId);

        /// <summary>
        /// 患者有效的临时收费按开单医生、科室合计
        /// </summary>
        DataSet SelectOutOrderChargeTempForGarneVelByDoc(decimal patId);

        /// <summary>
        /// 患者有效的临时收费按处方号、发票项目、开单科室、执行科室、医生合计（处方票据）
        /// </summary>
        DataSet SelectOutOrderChargeTempCollectChargeInvoice(decimal patId);

        /// <summary>
        /// 患者全部有效的临时收费
        /// </summary>
        IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByPatId(decimal patId);
    }
}

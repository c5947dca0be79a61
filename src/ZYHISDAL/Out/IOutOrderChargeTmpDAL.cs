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
        /// 患者有效的临时收费（带收费项目编码、名称与执行科室名 DEPT_NAME），按处方号排
        /// </summary>
        DataSet SelectOutOrderChargeTempForGarneVel(decimal patId);

        /// <summary>
        /// 患者有效的临时收费按开单医生、科室合计（ID 为“开单科室_医生”，CREATE_TIME 为最早开单时间）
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

        /// <summary>
        /// 改临时收费的分票票号（收款前按医生分票）
        /// </summary>
        bool UpdateInvoiceId(decimal autoId, decimal invoiceId);

        /// <summary>
        /// 临时收费开成订单：记下订单并置为无效（不再待收）
        /// </summary>
        bool UpdateTradeId(decimal autoId, decimal tradeId);

        /// <summary>
        /// 订单取消：其临时收费恢复为待收；有恢复的为 true
        /// </summary>
        bool RestoreByTradeId(decimal tradeId);

        /// <summary>
        /// 订单结算：删去其临时收费
        /// </summary>
        bool DeleteByTradeId(decimal tradeId);

        /// <summary>
        /// 患者待收的临时收费：INVOICE_ID（分票票号）、UESR_NAME（开单医生）、DEPT_NAME（开单科室）、AUTO_ID、AMOUNT、CHARGE_NAME、PRICE、QUANTITY、
        /// EXE_DEPT_NAME、DOSE_UNIT，按分票票号排
        /// </summary>
        DataSet SelectOutOrderChargeTemp(decimal patId);

        /// <summary>
        /// 满足调用方条件（SQL，SQL Server 的“库.架构.表”写法取其表名）的临时收费
        /// </summary>
        IList<OutOrderChargeTmp> SelectModelList(string where);

        /// <summary>
        /// 某类有效的附加费用项目（院区为空或 hospitalId）：CHARGE_ID、QUANTITY、PRICE、CHARGE_TYPE、EXE_DEPT_ID
        /// </summary>
        DataSet SelectAdditionalCharges(int additionalType, string hospitalId);

        /// <summary>
        /// 改临时收费的医嘱ID
        /// </summary>
        bool UpdateOrderId(decimal autoId, decimal orderId);

        /// <summary>
        /// 患者待收的临时收费（OUT_ORDER_CHARGE_TMP 的列）；费别为 -1 时不作条件
        /// </summary>
        DataSet SelectOutOrderChargeTmpDsByPatId(decimal patId, int chargeClassId);

        /// <summary>
        /// 执行院方设置的收款前调整药房的语句（@p0 患者、@p1 工作站、@p2 收款员），返回改到的行数
        /// </summary>
        int ExecChangePharmacySql(string sql, decimal patId, int workStationId, string casherId);

        /// <summary>
        /// 一条门诊医嘱明细（ORDER_ID 为 OUT_ORDER_ID）转入的有效临时收费
        /// </summary>
        IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByOrderId(decimal orderId);
    }
}

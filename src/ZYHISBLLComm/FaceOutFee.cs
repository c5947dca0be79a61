/*
 * Saves and queries outpatient temporary charges through IOutOrderChargeTmpDAL and writes invoice
 * cure details through IOutChargeCureDAL. RemoveOutOrderChargeTmpsByCol connects the pieces: it
 * finds the outpatient order details matching a column condition, selects their temporary charges,
 * returns virtual stock for stock-holding items and deletes each charge. The only shared value is
 * the health-exam charge type used to filter one query.
 */
using System.Collections.Generic;
using System.Linq;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;
using ZYHISDAL.Drug;
using ZYHISDAL.Order;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊计费：临时收费的保存与查询
    /// </summary>
    public class FaceOutFee : AbstractBLL
    {
        /// <summary>
        /// 体检的收费类型（ID1）
        /// </summary>
        private const decimal HealthExamId1 = 11;

        public FaceOutFee(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 保存一条临时收费，回填其 AutoId
        /// </summary>
        public bool SaveOutOrderChargeTmp(OutOrderChargeTmp chargeTmp)
        {
            chargeTmp.AutoId = GetDALInstance<IOutOrderChargeTmpDAL>().InsertOutOrderChargeTmp(chargeTmp);
            // An AutoId of zero or less from the insert counts as failure.
            return chargeTmp.AutoId > 0;
        }

        /// <summary>
        /// 患者未收费的体检临时收费
        /// </summary>
        public IList<OutOrderChargeTmp> GetHealthExamOutOrderChargeTmpByPatId(decimal patId)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTmpsByPatId(patId, HealthExamId1);
        }

        public FaceOutFee(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 写入一条门诊发票诊疗明细
        /// </summary>
        public bool AddNewOutChargeCure(OutChargeCure outChargeCure)
        {
            return GetDALInstance<ZYHISDAL.Out.IOutChargeCureDAL>().InsertOutChargeCure(outChargeCure) > 0;
        }

        /// <summary>
        /// 按 AutoId 取临时收费（不存在的略过）
        /// </summary>
        public IList<OutOrderChargeTmp> GetOutOrderChargeTmpByIds(IList<decimal> autoIds)
        {
            IOutOrderChargeTmpDAL dal = GetDALInstance<IOutOrderChargeTmpDAL>();
            // Runs one query per id, keeps the input order and drops ids with no row.
            return autoIds.Select(dal.SelectOutOrderChargeTmpById).Where(t => t != null).ToList();
        }

        /// <summary>
        /// 患者全部待收的临时收费
        /// </summary>
        public IList<OutOrderChargeTmp> GetOutOrderChargeTmpByPatId(decimal patId)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTmpsByPatId(patId);
        }

        /// <summary>
        /// 患者待收的临时收费按分票票号排，带开单医生、开单科室、收费项目与执行科室的名称（见 IOutOrderChargeTmpDAL.SelectOutOrderChargeTemp）
        /// </summary>
        public System.Data.DataSet GetOutOrderChargeTemp(decimal patId)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTemp(patId);
        }

        /// <summary>
        /// 删去患者某些门诊医嘱明细转入的临时收费：col 为明细的条件“列名=值”（如 out_order_id=3313503）；药品退回所扣的科室虚库存。
        /// 有删去的为 true
        /// </summary>
        public bool RemoveOutOrderChargeTmpsByCol(decimal outPatId, string col)
        {
            // A condition must contain exactly one '='. A value such as "a=b=c" splits into three
            // parts and throws. Name and value are trimmed.
            string[] pair = col.Split('=');
            if (pair.Length != 2)
            {
                throw new System.Exception("条件不正确：" + col);
            }
            IList<OutOrders> outOrders = GetDALInstance<IOutOrderDAL>().SelectOutOrdersByCol(outPatId, pair[0].Trim(), pair[1].Trim());
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            bool removed = false;
            // All matching detail ids are joined with commas into one lookup. If no details match,
            // an empty string is passed.
            foreach (OutOrderChargeTmp tmp in tmpDAL.SelectOutOrderChargeTmpsByOrderIds(string.Join(",", outOrders.Select(o => o.OutOrderId))))
            {
                // Charges found by order id but owned by another patient are skipped.
                if (tmp.PatId != outPatId)
                {
                    continue;
                }
                if (tmp.IsStore)
                {
                    // First throws if no detail has this id, which relies on the charge having
                    // been selected by those same detail ids.
                    OutOrders o = outOrders.First(x => x.OutOrderId == tmp.OrderId);
                    // Adds the charge's quantity back to the virtual stock of the detail's
                    // executing department and drug product.
                    GetDALInstance<IDrugStockDAL>().UpdateStockVirtual(o.ExeDeptId, o.DrugProduceId, tmp.Quantity);
                }
                // Uses |= rather than ||, so every delete still runs once one has succeeded.
                removed |= tmpDAL.DeleteOutOrderChargeTmpById(tmp.AutoId);
            }
            return removed;
        }

        /// <summary>
        /// 收费后把其中的检验项目（计价项目 FLAG_LAB）明细写入检验收费明细（LAB_OUT_CHARGE_CURE），供检验系统读取；返回写入的条数
        /// </summary>
        public int AddLabOutChargeCureSp(IList<OutChargeCure> outChargeList)
        {
            IOutChargeCureDAL dal = GetDALInstance<IOutChargeCureDAL>();
            // Inserts each cure in turn and counts those whose insert returned true.
            return outChargeList.Count(cure => dal.InsertLabOutChargeCure(cure.InvoiceDetailId));
        }

        /// <summary>
        /// 患者待收的临时收费（OUT_ORDER_CHARGE_TMP 的列）；费别为 -1 时不作条件。其余条件调用方均传默认值
        /// </summary>
        public System.Data.DataSet GetDataSetByPatId(decimal patId, int chargeClassId, string isSelf, string registerId, string isGroup)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTmpDsByPatId(patId, chargeClassId);
        }

        /// <summary>
        /// 按 AutoId 取临时收费，没有时为 null
        /// </summary>
        public OutOrderChargeTmp GetOutOrderChargeTmpById(decimal autoId)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTmpById(autoId);
        }
    }
}

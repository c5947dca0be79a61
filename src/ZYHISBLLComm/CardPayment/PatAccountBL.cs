/*
 * Reads outpatient account data: the virtual (emergency top-up) balance, the account row itself,
 * and what the patient still owes on unpaid temporary charges. Each method fetches a DAL through
 * the base class's GetDALInstance and returns its result. GetOutOrderChargeTmpAmount builds its
 * total on top of GetOutOrderChargeForUndergraduateTmpAmount, so both always agree. The class
 * keeps no state of its own beyond what AbstractBLL holds.
 */
using ZYHISDAL.Charge;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYUtilTools;
using System;
using System.Data;
using System.Linq;

namespace ZYHISBLLComm.CardPayment
{
    /// <summary>
    /// 患者账户业务
    /// </summary>
    public class PatAccountBL : AbstractBLL
    {
        /// <summary>
        /// Used where no ITransfer is at hand; only the data context goes to the base class.
        /// </summary>
        public PatAccountBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// Same as the other constructor, but also hands an ITransfer to the base class.
        /// </summary>
        public PatAccountBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 患者虚拟账户（应急充值）余额
        /// </summary>
        public decimal GetVirtualPatBalanceAccountById(decimal outPatId)
        {
            // The DAL computes the balance; nothing here adjusts it.
            return GetDALInstance<IPatAccountDAL>().SelectVirtualBalance(outPatId);
        }

        /// <summary>
        /// 门诊患者的账户，没有时为 null
        /// </summary>
        public PatAccount GetPatAccount(decimal outPatId)
        {
            return GetDALInstance<IPatAccountDAL>().SelectPatAccountByOutPatId(outPatId);
        }

        /// <summary>
        /// 患者未收费（有效临时收费）的应收合计
        /// </summary>
        public decimal GetOutOrderChargeTmpAmount(decimal outPatId)
        {
            // Adds up GET_AMOUNT over every row of the first table of the per-department and
            // per-doctor breakdown. For example, rows of 12.50 and 7.50 give 20.00. No rows give
            // 0. A DBNull amount makes Convert.ToDecimal throw.
            return GetOutOrderChargeForUndergraduateTmpAmount(outPatId).Tables[0].Rows.Cast<DataRow>().Sum(dr => Convert.ToDecimal(dr["GET_AMOUNT"]));
        }

        /// <summary>
        /// 患者未收费的临时收费按开单科室、医生合计（DEPT_NAME、UESR_NAME、GET_AMOUNT）
        /// </summary>
        public DataSet GetOutOrderChargeForUndergraduateTmpAmount(decimal outPatId)
        {
            return GetDALInstance<ZYHISDAL.Out.IOutOrderChargeTmpDAL>().SelectOutOrderChargeTempForGarneVelByDoc(outPatId);
        }
    }
}

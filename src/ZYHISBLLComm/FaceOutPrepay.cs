using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISDAL.Charge;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.Charge;
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊预交金（患者账户）收费
    /// </summary>
    public class FaceOutPrepay : AbstractBLL
    {
        /// <summary>
        /// 发票支付方式（OUT_CHARGE_PAY.PAY_TYPE_ID）：1 现金 2 卡（患者账户）支付
        /// </summary>
        private const int PayTypeCash = 1;
        private const int PayTypeCard = 2;

        /// <summary>
        /// 账户收支类型（PAT_ACCOUNT_RECORDS.AMOUNT_TYPE）：3 消费
        /// </summary>
        private const int AmountTypeConsumption = 3;

        public FaceOutPrepay(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj ?? new HISDataObj(DataBaseInfo.GetDataBaseNow()))
        {
        }

        /// <summary>
        /// 把患者的临时收费（按 AutoId 取库中的行）开成一张发票：每条转为一条发票明细并删去；
        /// isCardPay 时从患者账户扣去实收金额并记账，否则记为现金支付
        /// </summary>
        public ParamCardPayResult CashTmpChargeToInvoiceForWebService(IList<OutOrderChargeTmp> chargeTmpList, decimal patId, bool isCardPay)
        {
            return CashTmpChargeToInvoiceForWebService(chargeTmpList, patId, isCardPay, null);
        }

        /// <summary>
        /// 同上，支付按 payments 各记一笔（收款减找零），其中卡支付（支付方式 2）的部分从患者账户扣去；payments 为 null 时按 isCardPay 整单一笔
        /// </summary>
        public ParamCardPayResult CashTmpChargeToInvoiceForWebService(IList<OutOrderChargeTmp> chargeTmpList, decimal patId, bool isCardPay, IList<OutPayment> payments)
        {
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            IOutChargeMainDAL mainDAL = GetDALInstance<IOutChargeMainDAL>();
            IOutChargeCureDAL cureDAL = GetDALInstance<IOutChargeCureDAL>();
            IPatAccountDAL accountDAL = GetDALInstance<IPatAccountDAL>();
            List<OutOrderChargeTmp> tmps = new List<OutOrderChargeTmp>();
            foreach (OutOrderChargeTmp item in chargeTmpList)
            {
                OutOrderChargeTmp tmp = tmpDAL.SelectOutOrderChargeTmpById(item.AutoId);
                if (tmp == null || tmp.PatId != patId || tmp.IsInvalid)
                {
                    throw new Exception("临时收费" + item.AutoId + "不存在或已收费");
                }
                tmps.Add(tmp);
            }
            if (tmps.Count == 0)
            {
                throw new Exception("没有要收费的项目");
            }
            OutChargeMain main = new OutChargeMain();
            main.OutPatId = patId;
            main.CardId = tmps[0].CardId;
            main.ChargeClassId = tmps[0].ChargeClassId;
            main.Amount = tmps.Sum(t => t.Amount);
            main.PreferentialAmount = tmps.Sum(t => t.PreferentialAmount);
            main.MedInsuranceAmount = tmps.Sum(t => t.MedInsuranceAmount);
            main.GetAmount = tmps.Sum(t => t.GetAmount);
            main.OperatorId = hisDataObj.UserSysId;
            main.HospitalId = hisDataObj.HospitalId;
            main.ChargeTime = hisDataObj.DateTimeNow;
            main.CreateTime = main.ChargeTime;
            if (payments == null)
            {
                payments = new List<OutPayment> { new OutPayment { PayType = isCardPay ? PayTypeCard : PayTypeCash, InAmount = main.GetAmount } };
            }
            decimal cardAmount = payments.Where(p => p.PayType == PayTypeCard).Sum(p => p.InAmount - p.OutAmount);
            PatAccount account = null;
            if (cardAmount > 0)
            {
                account = accountDAL.SelectPatAccountByOutPatId(patId);
                if (account == null)
                {
                    throw new Exception("患者没有账户");
                }
                if (account.Balance < cardAmount)
                {
                    throw new Exception("账户余额不足");
                }
            }
            main.InvoiceId = mainDAL.InsertOutChargeMain(main);
            ParamCardPayResult result = new ParamCardPayResult();
            result.outChargeMain = main;
            result.outChargeList = new List<OutChargeCure>();
            foreach (OutOrderChargeTmp tmp in tmps)
            {
                OutChargeCure cure = new OutChargeCure();
                cure.InvoiceId = main.InvoiceId;
                cure.OutPatId = patId;
                cure.CardId = tmp.CardId;
                cure.OrderId = tmp.OrderId;
                cure.ChargeId = tmp.ChargeId;
                cure.ChargeType = tmp.ChargeType;
                cure.Price = tmp.Price;
                cure.Quantity = tmp.Quantity;
                cure.Amount = tmp.Amount;
                cure.PreferentialAmount = tmp.PreferentialAmount;
                cure.MedInsuranceAmount = tmp.MedInsuranceAmount;
                cure.GetAmount = tmp.GetAmount;
                cure.DocSysId = tmp.DocSysId;
                cure.BillDeptId = tmp.BillDeptId;
                cure.ExeDeptId = tmp.ExeDeptId;
                cure.Id1 = tmp.Id1;
                cure.Col1 = tmp.Col1;
                cure.HospitalId = tmp.HospitalId;
                cure.CreateTime = main.ChargeTime;
                cure.InvoiceDetailId = cureDAL.InsertOutChargeCure(cure);
                if (!tmpDAL.DeleteOutOrderChargeTmpById(tmp.AutoId))
                {
                    throw new Exception("临时收费" + tmp.AutoId + "不存在或已收费");
                }
                result.outChargeList.Add(cure);
            }
            foreach (OutPayment payment in payments)
            {
                mainDAL.InsertOutChargePay(main.InvoiceId, payment.PayType, payment.InAmount - payment.OutAmount);
            }
            if (cardAmount > 0)
            {
                accountDAL.AddPatAccountAmount(account, main.CardId, -cardAmount, AmountTypeConsumption, main.InvoiceId, main.OperatorId);
            }
            return result;
        }
    }
}

/*
 * Prices a registration from its registration class and records the fee as an outpatient invoice.
 * GetRegisterChargeBaseAfterPreferential returns "1|price" or "0|reason", and
 * GetNewRegisterCharges parses that into at most one charge line. SaveRegisterCharge checks
 * payments against the lines, then writes the invoice header, detail and pay rows. It also deducts
 * the card part (pay type 2) from the patient account and returns the invoice as XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.Charge;
using ZYHISDAL.DICT;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLMZSK
{
    public class RegisterChargeBL : AbstractBLL, IRegisterChargeBL
    {
        public RegisterChargeBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public RegisterChargeBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public string GetRegisterChargeBaseAfterPreferential(ParamGetRegisterCharge paramGetRegisterCharge)
        {
            RegisterInfo register = paramGetRegisterCharge.RegisterInfo;
            // DataTable.Select filters the returned class table in memory by class ID; no row
            // means the class is not in that result.
            DataRow[] rows = GetDALInstance<IRegisterClassDAL>().SelectRegisterClass("0").Tables[0].Select("REGISTER_CLASS_ID = " + register.RegisterClassId);
            if (rows.Length == 0)
            {
                return "0|挂号类别" + register.RegisterClassId + "不存在或已作废";
            }
            // IsFirst picks PRICE_FIRST, otherwise PRICE_SECOND; class 7 with PRICE_FIRST 10 and
            // IsFirst true gives "1|10".
            return "1|" + rows[0][register.IsFirst ? "PRICE_FIRST" : "PRICE_SECOND"];
        }

        public IList<OutCharge> GetNewRegisterCharges(ParamGetRegisterCharge paramGetRegisterCharge, bool isPreTest)
        {
            string[] charge = GetRegisterChargeBaseAfterPreferential(paramGetRegisterCharge).Split('|');
            if (charge[0] != "1")
            {
                // null means an unknown class, while an empty list means a free class with no
                // charge item.
                return null;
            }
            decimal fee = Convert.ToDecimal(charge[1]);
            List<OutCharge> charges = new List<OutCharge>();
            RegisterInfo register = paramGetRegisterCharge.RegisterInfo;
            OutPAT outPat = paramGetRegisterCharge.OutPatInfo;
            DataRow registerClass = GetDALInstance<IRegisterClassDAL>().SelectRegisterClass("0").Tables[0].Select("REGISTER_CLASS_ID = " + register.RegisterClassId)[0];
            //免费的挂号类别：有收费项目时给出 0 元的项目（可开 0 元发票），没有收费项目时不产生费用
            if (fee == 0 && Convert.ToDecimal(registerClass["CHARGE_ID"]) == -1)
            {
                // Example: fee 0 with CHARGE_ID 305 still yields one 0 line, while fee 0 with
                // CHARGE_ID -1 yields this empty list.
                return charges;
            }
            // Quantity is 1, so Price, Amount and GetAmount all equal the fee. The registration
            // department serves as both billing and executing department.
            charges.Add(new OutCharge
            {
                OutPatId = outPat.OutPatId, CardId = outPat.OutCardId, ChargeId = Convert.ToDecimal(registerClass["CHARGE_ID"]), Price = fee, Quantity = 1, Amount = fee,
                GetAmount = fee, DocSysId = register.DocId, BillDeptId = register.DeptId, ExeDeptId = register.DeptId, SelfBurdenRatio = 100,
                HospitalId = hisDataObj.HospitalId, CreateTime = hisDataObj.DateTimeNow
            });
            return charges;
        }

        public string SaveRegisterCharge(ParamSaveRegisterCharge paramSaveRegisterCharge)
        {
            OutPAT outPat = paramSaveRegisterCharge.OutPatInfo;
            RegisterInfo register = paramSaveRegisterCharge.RegisterInfo;
            IList<OutCharge> charges = paramSaveRegisterCharge.ChargeList;
            decimal total = charges.Sum(c => c.Amount);
            // Net paid must equal the charges' Amount sum exactly; charges of 12 paid as In 20,
            // Out 8 pass.
            decimal paid = paramSaveRegisterCharge.PayList.Sum(p => p.InAmount - p.OutAmount);
            if (paid != total)
            {
                throw new Exception("支付金额" + paid + "与挂号费" + total + "不符");
            }
            // ReceiverAmount and ChangeAmount keep the gross figures, 20 and 8 in that example,
            // while Amount and GetAmount hold the net 12.
            OutChargeMain main = new OutChargeMain
            {
                OutPatId = outPat.OutPatId, CardId = outPat.OutCardId, ChargeClassId = outPat.ChargeClassId, Amount = total, GetAmount = total,
                ReceiverAmount = paramSaveRegisterCharge.PayList.Sum(p => p.InAmount), ChangeAmount = paramSaveRegisterCharge.PayList.Sum(p => p.OutAmount),
                InvoiceType = 1, OperatorId = register.OperatorId, OperatorDeptId = register.OperatorDeptId, HospitalId = hisDataObj.HospitalId,
                ChargeTime = hisDataObj.DateTimeNow, CreateTime = hisDataObj.DateTimeNow, TallyTime = register.TallyTime
            };
            IOutChargeMainDAL mainDAL = GetDALInstance<IOutChargeMainDAL>();
            main.InvoiceId = mainDAL.InsertOutChargeMain(main);
            IOutChargeCureDAL cureDAL = GetDALInstance<IOutChargeCureDAL>();
            foreach (OutCharge charge in charges)
            {
                charge.InvoiceId = main.InvoiceId;
                // Each charge object is updated in place, so the caller's ChargeList carries the
                // invoice and detail IDs afterwards.
                charge.InvoiceDetailId = cureDAL.InsertOutChargeCure(charge);
            }
            foreach (OutPayment payment in paramSaveRegisterCharge.PayList)
            {
                mainDAL.InsertOutChargePay(main.InvoiceId, payment.PayType, payment.InAmount - payment.OutAmount);
            }
            // Only pay type 2 draws on the patient account; its net total is deducted once, after
            // the balance check.
            decimal cardPaid = paramSaveRegisterCharge.PayList.Where(p => p.PayType == 2).Sum(p => p.InAmount - p.OutAmount);
            if (cardPaid > 0)
            {
                IPatAccountDAL accountDAL = GetDALInstance<IPatAccountDAL>();
                ZYHISModel.COMM.PatAccount account = accountDAL.SelectPatAccountByOutPatId(outPat.OutPatId);
                // A missing account and a balance below the card share get the same error; a
                // balance exactly equal to the share is enough.
                if (account == null || account.Balance < cardPaid)
                {
                    throw new Exception("账户余额不足");
                }
                accountDAL.AddPatAccountAmount(account, outPat.OutCardId, -cardPaid, 3, main.InvoiceId, register.OperatorId);
            }
            register.Amount = total;
            return main.ToXML().OuterXml;
        }
    }
}

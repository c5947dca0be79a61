/*
 * Handles outpatient registration through three separate entry points. A pre-check answers "true"
 * or "false" and gives a reason. Creation prices the fee, matches it against the payments, claims
 * a schedule slot, issues a fee invoice and inserts the registration. Cancellation voids the
 * registration, frees the slot and refunds the invoice. Creation works on the instance's transfer
 * and hisDataObj, which come from the constructors, and commits only after every step has
 * succeeded; cancellation uses the transfer carried in its parameter. Creation and cancellation
 * report failures as a "程序错误|reason" string or in the result's ex field.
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
    /// <summary>
    /// 挂号：挂号前检查、建挂号（收挂号费、占用号源）
    /// </summary>
    public class RegisterBuilderBL : AbstractBLL, IRegisterBuilderBL
    {
        public RegisterBuilderBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// Hands the caller's transfer to the base class; CreateRegister both queues its work on
        /// this transfer and commits it through ExecuteAll.
        /// </summary>
        public RegisterBuilderBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 挂号类别须有效；患者当天未挂过该医生的号；医生当天有排班时已挂号数未到挂号限额
        /// </summary>
        public string RegistrationJurisdictionSP(decimal outPatId, string docId, int registerClassId, string deptId, string userSysId, ref string message)
        {
            // Falls back to the database clock when no hisDataObj was supplied; the same date is
            // used for both the repeat-registration check and the schedule check.
            DateTime today = hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow;
            // The class list is filtered in memory by id; if nothing matches, the class is treated
            // as missing or voided.
            if (GetDALInstance<IRegisterClassDAL>().SelectRegisterClass("0").Tables[0].Select("REGISTER_CLASS_ID = " + registerClassId).Length == 0)
            {
                message = "挂号类别" + registerClassId + "不存在或已作废";
                return "false";
            }
            // Any earlier registration by this patient with this doctor on the same date blocks a
            // second one.
            if (GetDALInstance<IRegisterDAL>().SelectRegisterCount(outPatId, docId, today) > 0)
            {
                message = "患者当天已挂过该医生的号";
                return "false";
            }
            DataSet limits = GetDALInstance<IOutWatchScheduleDAL>().SelectRegisterInfoByDocId(docId, today.ToString("yyyy-MM-dd"));
            // With no schedule row for today the limit check is skipped and registration is
            // allowed; otherwise only the first row counts, e.g. 30 taken of 30 allowed fails,
            // while 29 of 30 passes.
            if (limits.Tables[0].Rows.Count > 0
                && Convert.ToInt32(limits.Tables[0].Rows[0]["HAVE_RESISTER_NUM"]) >= Convert.ToInt32(limits.Tables[0].Rows[0]["ALL_RESISTER_NUM"]))
            {
                message = "医生当天的号已挂满";
                return "false";
            }
            return "true";
        }

        /// <summary>
        /// 挂号费按挂号类别（初诊、复诊价）；支付合计（收款减找零）须等于挂号费；有时间点时须是该排班的号源，挂号后置为已挂号、班次取排班的，挂号序号取号源序号（无号源时为医生当日第几个号）。
        /// 发票号、结算单号、说明与三个标志调用方均传空或 false
        /// </summary>
        public string CreateRegister(ParamRegisterCreate paramRegisterCreate, string invoiceCode, string netWorkBillNo, string memo, bool isPrintInvoice, bool isReprint, bool isOffline)
        {
            // The current database time is supplied here because CreateTime and the invoice both
            // read it from hisDataObj.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(DataBaseInfo.GetDataBaseNow());
            }
            RegisterInfo register = paramRegisterCreate.RegisterInfo;
            OutPAT outPat = paramRegisterCreate.OutPatInfo;
            try
            {
                if (outPat == null)
                {
                    throw new Exception("患者不存在");
                }
                // The fee comes back as "1|amount" or "0|reason"; any flag other than "1" turns
                // the reason into the error message.
                string[] charge = new RegisterChargeBL(transfer, hisDataObj).GetRegisterChargeBaseAfterPreferential(
                    new ParamGetRegisterCharge { OutPatInfo = outPat, RegisterInfo = register, WorkStationInfo = paramRegisterCreate.WorkStationInfo }).Split('|');
                if (charge[0] != "1")
                {
                    throw new Exception(charge[1]);
                }
                decimal fee = Convert.ToDecimal(charge[1]);
                // Net paid is received minus change summed over all payments, e.g. 20 received
                // with 5 change matches a 15 fee; any difference aborts before the slot or the
                // invoice is touched.
                decimal paid = paramRegisterCreate.PayList.Sum(p => p.InAmount - p.OutAmount);
                if (paid != fee)
                {
                    throw new Exception("支付金额" + paid + "与挂号费" + fee + "不符");
                }
                IRegisterDAL registerDAL = GetDALInstance<IRegisterDAL>();
                // The default sequence number is the doctor's registration count for the
                // registration time plus one, e.g. 7 existing gives "8"; a matched slot overrides
                // it below.
                register.RegisterCode = (registerDAL.SelectDocRegisterCount(register.DocId, register.RegisterTime) + 1).ToString();
                // A slot is used only when both the time point and the schedule id are set; if
                // either is empty, the default sequence number stays and no slot is claimed.
                if (!string.IsNullOrEmpty(register.TimePonit) && !string.IsNullOrEmpty(register.WatchScheduleUniqueId))
                {
                    DataSet timeDian = registerDAL.GetTimeDianByTimeIdANDWatchId(register.TimePonit, register.WatchScheduleUniqueId);
                    if (timeDian.Tables[0].Rows.Count == 0)
                    {
                        throw new Exception("号源" + register.TimePonit + "不是排班" + register.WatchScheduleUniqueId + "的");
                    }
                    register.CycleId = Convert.ToDecimal(timeDian.Tables[0].Rows[0]["CYCLE_ID"]);
                    register.RegisterCode = timeDian.Tables[0].Rows[0]["SERIAL_NUMBER"].ToString();
                    // The slot is marked used before the invoice and the insert, so a later
                    // failure reaches RollbackTran in the catch below.
                    registerDAL.UpdateTimeDianUsed(register.TimePonit);
                }
                register.OutPatId = outPat.OutPatId;
                register.OutCardId = outPat.OutCardId;
                register.HospitalId = hisDataObj.HospitalId;
                register.CreateTime = hisDataObj.DateTimeNow;
                register.Amount = fee;
                // -1 marks that there is no invoice; the return string prints only positive ids,
                // so it shows "不含费用" instead.
                register.InvoiceId = -1;
                if (fee > 0)
                {
                    register.InvoiceId = CreateRegisterInvoice(outPat, register, paramRegisterCreate.PayList);
                }
                if (!registerDAL.InsertRegister(register))
                {
                    throw new Exception("写入挂号失败");
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including the validation throws, is rolled back
                // and returned as "程序错误|message" instead of propagating.
                transfer.RollbackTran();
                return "程序错误|" + ex.Message;
            }
            // The commit happens only after the registration row is queued; a failed commit is
            // rolled back and reported the same way.
            if (!transfer.ExecuteAll())
            {
                transfer.RollbackTran();
                return "程序错误|提交事务失败";
            }
            // On success the result reads invoice id, registration id, patient id, card id and
            // fee, e.g. "10023|556|8801|C01|15".
            return (register.InvoiceId > 0 ? register.InvoiceId.ToString() : "不含费用") + "|" + register.RegisterId + "|" + outPat.OutPatId + "|" + outPat.OutCardId + "|" + register.Amount;
        }

        /// <summary>
        /// 挂号费发票：一条挂号类别收费项目的明细，各支付方式一笔支付，卡（患者账户，支付方式 2）支付的部分从账户扣款（余额须够）；返回发票ID
        /// </summary>
        internal decimal CreateRegisterInvoice(OutPAT outPat, RegisterInfo register, List<OutPayment> payList)
        {
            // The class's CHARGE_ID names the fee item; if the class is not found, the [0] index
            // throws, and CreateRegister's catch turns that into an error string.
            DataRow registerClass = GetDALInstance<IRegisterClassDAL>().SelectRegisterClass("0").Tables[0].Select("REGISTER_CLASS_ID = " + register.RegisterClassId)[0];
            // One line covers the whole fee: quantity 1, with price, amount and amount due all
            // equal to register.Amount and a self-burden ratio of 100.
            OutCharge charge = new OutCharge
            {
                OutPatId = outPat.OutPatId, CardId = outPat.OutCardId, ChargeId = Convert.ToDecimal(registerClass["CHARGE_ID"]), Price = register.Amount, Quantity = 1,
                Amount = register.Amount, GetAmount = register.Amount, DocSysId = register.DocId, BillDeptId = register.DeptId, ExeDeptId = register.DeptId,
                SelfBurdenRatio = 100, HospitalId = hisDataObj.HospitalId, CreateTime = hisDataObj.DateTimeNow
            };
            new RegisterChargeBL(transfer, hisDataObj).SaveRegisterCharge(new ParamSaveRegisterCharge
            {
                OutPatInfo = outPat, RegisterInfo = register, PayList = payList, ChargeList = new List<OutCharge> { charge }
            });
            // SaveRegisterCharge writes the new invoice id back onto the charge, so the id is read
            // from the charge object after the call.
            return charge.InvoiceId;
        }

        /// <summary>
        /// 退号（在参数的事务上做并提交）：挂号作废并记下原因，占用的号源放回；挂号费发票按 RefundPay 红冲（退回原支付），
        /// 余下的明细重开。失败时回滚，ex 为原因
        /// </summary>
        public ResultOutRefund InvalidRegister(ParamInvalidRegister paramInvalidRegister)
        {
            ResultOutRefund result = new ResultOutRefund();
            ITransfer tf = paramInvalidRegister.Transfer;
            RegisterInfo register = paramInvalidRegister.Register;
            try
            {
                IRegisterDAL registerDAL = GetDALInstance<IRegisterDAL>(tf);
                // A false update is read as an already voided registration and aborts before the
                // slot or the invoice is touched.
                if (!registerDAL.UpdateRegisterInvalid(register.RegisterId, register.InvalidCause))
                {
                    throw new Exception("挂号已作废");
                }
                // Only a registration that took a slot has one to free.
                if (!string.IsNullOrEmpty(register.TimePonit))
                {
                    registerDAL.UpdateTimeDianFree(register.TimePonit);
                }
                // An empty RefundPay leaves the fee invoice untouched, and PrintInvoiceIdList is
                // then left unset.
                if (paramInvalidRegister.RefundPay.Count > 0)
                {
                    OutChargeMain reissue = new FaceOutPrepay(tf, paramInvalidRegister.HisDataObj).RefundInvoice(register.InvoiceId, paramInvalidRegister.RefundPay,
                        new List<OutPayment>(), "");
                    // A null reissue gives an empty PrintInvoiceIdList.
                    result.PrintInvoiceIdList = reissue == null ? "" : reissue.InvoiceId.ToString();
                }
                if (!tf.ExecuteAll())
                {
                    throw new Exception("提交事务失败");
                }
                result.IsSucess = true;
            }
            catch (Exception ex)
            {
                // IsSucess stays false and the exception is returned in ex rather than thrown.
                tf.RollbackTran();
                result.ex = ex;
            }
            return result;
        }
    }
}

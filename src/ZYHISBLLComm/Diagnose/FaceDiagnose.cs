/*
 * Saves outpatient diagnoses and keeps the linked registration in step with them. Adding or
 * modifying first writes the diagnosis row together with the visit columns built by VisitColumns.
 * SaveRegister then updates the register's first-visit flag and class, and settles the
 * registration fee. On a cancel or class change it deletes the pending registration-fee temp
 * charges. Unless the fee is being cancelled or is already held, TakeRegisterCharge writes one
 * discounted temp charge per priced fee item. Rule violations in SaveRegister are thrown as
 * exceptions, while a failed update returns a message.
 */
using System;
using System.Collections.Generic;
using ZYHISBLLComm.Out;
using ZYHISDAL.COMM;
using ZYHISDAL.DICT;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;
using System.Linq;

namespace ZYHISBLLComm.Diagnose
{
    /// <summary>
    /// 诊断业务
    /// </summary>
    public class FaceDiagnose : AbstractBLL
    {
        public FaceDiagnose(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceDiagnose(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 一次医生接诊（医生挂号ID）已下的门诊诊断，后下的在前
        /// </summary>
        public List<OutPatDiagnose> GetOutPatDiagnoseByRegisterIdPast(decimal docRegisterId)
        {
            return GetDALInstance<IOutPatDiagnoseDAL>().SelectOutPatDiagnoseByDocRegisterId(docRegisterId).ToList();
        }

        /// <summary>
        /// 一次挂号下某医生的门诊诊断，没有时为 null
        /// </summary>
        public OutPatDiagnose GetOutPatDiagnoseByRegisterIdAndDocId(decimal registerId, string docId)
        {
            return GetDALInstance<IOutPatDiagnoseDAL>().SelectOutPatDiagnoseByRegisterId(registerId, docId);
        }

        /// <summary>
        /// 新下门诊诊断（含就诊方式），并改挂号的初诊标志与（允许时）挂号类别；成功时为 ""
        /// </summary>
        public string AddOutPatDiagnose(ParamAddOutPatDiagnose param, ref string sql)
        {
            // The model stores OutPatId as text, so the decimal patient ID is copied in as a
            // string before the insert.
            param.OutPatDiagnoseModel.OutPatId = param.OutPatId.ToString();
            // The key returned by the insert is written back into AutoId, so the caller's model
            // holds the new row's ID.
            param.OutPatDiagnoseModel.AutoId = GetDALInstance<IOutPatDiagnoseDAL>().InsertOutPatDiagnose(param.OutPatDiagnoseModel, VisitColumns(param));
            // The register is handled only after the diagnosis row is written. SaveRegister's ""
            // or thrown exception becomes this method's result.
            return SaveRegister(param);
        }

        /// <summary>
        /// 改已下的门诊诊断（按 AutoId），同 AddOutPatDiagnose 处理挂号；成功时为 ""
        /// </summary>
        public string ModiOutPatDiagnose(ParamAddOutPatDiagnose param, ref string sql)
        {
            param.OutPatDiagnoseModel.OutPatId = param.OutPatId.ToString();
            // If the update fails, the register is left untouched and the message is returned
            // instead of "".
            if (!GetDALInstance<IOutPatDiagnoseDAL>().UpdateOutPatDiagnose(param.OutPatDiagnoseModel, VisitColumns(param)))
            {
                return "修改门诊诊断失败！";
            }
            return SaveRegister(param);
        }

        /// <summary>
        /// 就诊方式：初诊、病危、症状、门诊处置
        /// </summary>
        private static object[] VisitColumns(ParamAddOutPatDiagnose param)
        {
            // Column names and values alternate in the array. Symptom IDs are comma-joined, so [3,
            // 7] gives "3,7", and null gives "".
            return new object[] { "FLAG_FIRST", param.FlagFirst, "FLAG_SERIOUS", param.FlagSerious, "OUT_DEAL_ID", param.outDealId,
                "OUT_DEAL_MEMO", param.OutDealMemo, "SYMPTOMS", param.Symptoms == null ? "" : string.Join(",", param.Symptoms) };
        }

        /// <summary>
        /// 挂号处理：改初诊标志与（允许更改挂号类别费用时）挂号类别。医生收取挂号费（IsCharge）时挂号类别的挂号费记入该挂号的临时收费；
        /// 允许取消或更改挂号类别费用（IsCanCancelOrUpdateRegisterClassCharge 为 "1"）时，取消挂号费（IsCancelCharge 为 "1"）撤去未缴的挂号费，
        /// 改挂号类别则按新类别重记未缴的挂号费；已缴的挂号费不能取消
        /// </summary>
        private string SaveRegister(ParamAddOutPatDiagnose param)
        {
            decimal registerId = param.OutPatDiagnoseModel.RegisterId;
            bool canChange = param.IsCanCancelOrUpdateRegisterClassCharge == "1";
            IRegisterDAL registerDAL = GetDALInstance<IRegisterDAL>();
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            // The register is read before UpdateRegisterForDiagnose runs, so
            // register.RegisterClassId below still holds the class in effect before this save. The
            // class-change test compares against that value.
            RegisterInfo register = registerDAL.SelectRegisterById(registerId);
            // When class changes are not allowed, -1 is passed in place of the class. FlagFirst 1
            // passes true for a first visit.
            registerDAL.UpdateRegisterForDiagnose(registerId, param.FlagFirst == 1, canChange ? param.RegisterClassId : -1);
            // The pending list holds this register's registration-fee temp charges, picked from
            // all of the patient's temp charges. A missing register gives an empty list, which
            // also stops the update test below from reading register.
            List<OutOrderChargeTmp> pending = register == null ? new List<OutOrderChargeTmp>()
                : tmpDAL.SelectOutOrderChargeTmpsByPatId(register.OutPatId).Where(t => t.RegisterId == registerId && t.IsRegisterCharge).ToList();
            bool cancel = canChange && param.IsCancelCharge == "1";
            // For example, with canChange true, one pending fee, a requested class of 5 and a
            // current class of 3, update is true. A requested class of 0 or 3 makes it false.
            bool update = canChange && pending.Count > 0 && param.RegisterClassId > 0 && param.RegisterClassId != register.RegisterClassId;
            // With nothing to cancel, change or charge, the method returns before the existence
            // check, so a missing register is accepted on this path.
            if (!cancel && !update && !param.IsCharge)
            {
                return "";
            }
            if (register == null)
            {
                throw new Exception("挂号记录[" + registerId + "]不存在！");
            }
            // The fee counts as already held when the register is flagged as charged or already
            // has an invoice.
            bool taken = register.IsCharge || register.InvoiceId > 0;
            // Cancelling is refused when the fee is held, no pending temp charge is left to
            // remove, and either an invoice exists or the class's fees sum above 0. The fees are
            // summed for the register's own first-visit state. A class whose fees sum to 0 can
            // still be cancelled when there is no invoice.
            if (cancel && taken && pending.Count == 0
                && (register.InvoiceId > 0 || GetDALInstance<IRegisterClassDAL>().SelectRCChargeByRCID(register.RegisterClassId, register.IsFirst).Values.Sum() > 0))
            {
                throw new Exception("挂号费已缴，不能取消！");
            }
            if (cancel || update)
            {
                // On a cancel or change, every pending fee row is deleted and the register's
                // charge flag and amount are reset. Clearing taken lets the new class's fee be
                // taken below.
                pending.ForEach(t => tmpDAL.DeleteOutOrderChargeTmpById(t.AutoId));
                registerDAL.UpdateRegisterCharge(registerId, false, 0);
                taken = false;
            }
            // A fee is taken whenever the method is not cancelling and no fee is held. The class
            // used is the requested one when changes are allowed and it is positive, otherwise the
            // register's current class. For example, with update true, the old rows are removed
            // and the new class's fee is recorded.
            if (!cancel && !taken)
            {
                registerDAL.UpdateRegisterCharge(registerId, true,
                    TakeRegisterCharge(register, canChange && param.RegisterClassId > 0 ? param.RegisterClassId : register.RegisterClassId, param.FlagFirst == 1));
            }
            return "";
        }

        /// <summary>
        /// 挂号类别的挂号费（初诊或复诊价）记入挂号的临时收费（挂号费、非医嘱），按患者类别优惠；返回挂号费
        /// </summary>
        private decimal TakeRegisterCharge(RegisterInfo register, int registerClassId, bool isFirst)
        {
            // The patient supplies the card, charge class and patient type for each temp charge,
            // and a missing patient throws.
            OutPAT pat = new OutPatBL(transfer, hisDataObj).GetSingleOutPATById(register.OutPatId);
            if (pat == null)
            {
                throw new Exception("患者[" + register.OutPatId + "]不存在！");
            }
            decimal total = 0;
            // Key is the charge item ID and Value is its price for this class and visit type.
            // Items priced at zero or below are skipped.
            foreach (KeyValuePair<decimal, decimal> fee in GetDALInstance<IRegisterClassDAL>().SelectRCChargeByRCID(registerClassId, isFirst).Where(f => f.Value > 0))
            {
                ChargePrice price = GetDALInstance<IChargePriceDAL>().SelectChargePriceById(fee.Key);
                if (price == null)
                {
                    throw new Exception("挂号费收费项目[" + fee.Key + "]不存在！");
                }
                // The discount is worked out per item for a quantity of 1 and the patient's type.
                PreferentialReturnValue prefer = new FacePrefer(transfer, hisDataObj).GetSinglePreferentialPrice(
                    new PreferentialSingleItemModel { ItemId = fee.Key, Price = fee.Value, Quantity = 1, PatTypeId = pat.PatTypeId }, 1);
                // Each item is written as a doctor-entered temp charge on this register, with -1
                // in the order, usage, frequency and ID fields. IsRegisterCharge is set to true,
                // which is the flag SaveRegister filters pending rows by.
                new FaceOutFee(transfer, hisDataObj).SaveOutOrderChargeTmp(new OutOrderChargeTmp
                {
                    PatId = pat.OutPatId, CardId = pat.OutCardId, RegisterId = register.RegisterId, OrderMainId = -1, OrderNo = -1, DocSysId = hisDataObj.UserSysId,
                    BillDeptId = hisDataObj.DeptId, ExeDeptId = hisDataObj.DeptId, ChargeId = fee.Key, ParentChargePriceId = fee.Key, ChargeType = price.ChargeType,
                    ChargeClassId = pat.ChargeClassId, PatTypeId = pat.PatTypeId, Quantity = 1, GroupAmount = 1, Unit = price.MeasureUnitName, Spec = price.Spec,
                    Price = fee.Value, Amount = prefer.Amount, PreferentialAmount = prefer.TotalPreferAmount, PreferAmount1 = prefer.PreferAmount1,
                    GetAmount = prefer.GetAmount, SelfBurdenRatio = 100, UsageId = -1, FrequencyId = -1, Id1 = -1, Id2 = -1, PresCode = "", IsSuper = price.IsSuper,
                    IsDoc = true, IsRegisterCharge = true, OrderSource = -1, HospitalId = hisDataObj.HospitalId, OperatorId = hisDataObj.UserSysId,
                    CreateTime = hisDataObj.DateTimeNow
                });
                // The total sums list prices, not discounted amounts. For example, items priced 10
                // and 5 give 15 whatever discount applies.
                total += fee.Value;
            }
            return total;
        }
    }
}

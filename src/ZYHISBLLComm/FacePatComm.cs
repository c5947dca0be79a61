/*
 * Gives other modules one entry point for patient, card and discharge-booking lookups and updates.
 * Most methods pass their arguments straight to a DAL from GetDALInstance and return its result
 * unchanged. A few combine steps: the bed label joins the admission record, the bed and the
 * patient name; the card-status check turns a card lookup into a message; and the pre-discharge
 * check counts bills and unexecuted order records. ExecReqOutHospital is the only method that
 * builds its own Transfer. It runs its checks through the instance's DAL, then sends every write
 * through that new Transfer and finishes it once with a success flag.
 */
using System;
using System.Data;
using System.Linq;
using ZYHISDAL.Bed;
using ZYHISDAL.Charge;
using ZYHISDAL.In;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 患者公共查询
    /// </summary>
    public class FacePatComm : AbstractBLL
    {
        public FacePatComm(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FacePatComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按ID取有效的门诊患者（带性别名称），没有时为 null
        /// </summary>
        public OutPAT GetSingleOutPATById(decimal outPatId)
        {
            return GetDALInstance<ZYHISDAL.Out.IOutPatDAL>().SelectOutPat(outPatId, 0);
        }

        /// <summary>
        /// 按入院ID、在院状态取住院患者信息
        /// </summary>
        public DataSet InPatInfoQueryByPatInHosId(string patInHosId, string patInStatus)
        {
            // Both strings go through Convert, so a null becomes 0 and non-numeric text throws
            // FormatException before any query runs.
            return GetDALInstance<IInPatsDAL>().SelectInPatInfoByPatInHosId(Convert.ToDecimal(patInHosId), Convert.ToInt32(patInStatus));
        }

        /// <summary>
        /// 按住院号（已加单引号、逗号连起）、在院状态取住院患者信息
        /// </summary>
        public DataSet InPatInfoQueryByPatInHosCode(string patInHosCodes, string patInStatus)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatInfoByPatInHosCodes(patInHosCodes, Convert.ToInt32(patInStatus));
        }

        /// <summary>
        /// 按入院ID取入院记录，没有时为 null
        /// </summary>
        public PatInHospital GetPatInHospital(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHospital(patInHosId);
        }

        /// <summary>
        /// 查卡状态：卡正常时返回 "" 并带出卡；卡号不存在时返回 ""、卡为 null；卡不是正常状态时返回原因、卡为 null
        /// </summary>
        public string CheckOutCardsStatus(string outCardNo, int cardType, out OutCards outCards)
        {
            // Cleared first so every return path leaves the out parameter set; it receives the
            // card only when the status check passes.
            outCards = null;
            OutCards card = GetDALInstance<IOutCardsDAL>().SelectOutCardsByNo(outCardNo, cardType);
            // A missing card falls through to return "" with outCards null, which is the same
            // string as for a normal card, so callers must test outCards to tell the two apart.
            // Only a found card with a non-zero status gets a message: status 3, for example,
            // gives "卡号…当前状态为3，不可用".
            if (card != null && card.CardStatus != 0)
            {
                return "卡号" + outCardNo + "当前状态为" + card.CardStatus + "，不可用";
            }
            outCards = card;
            return "";
        }

        /// <summary>
        /// 门诊卡绑定（bankCardNo 为空串时解除）银行卡
        /// </summary>
        public bool SingBankNoByOutCardId(decimal outCardId, string bankCardNo)
        {
            return GetDALInstance<IOutCardsDAL>().UpdateSignBankCardCode(outCardId, bankCardNo);
        }

        /// <summary>
        /// 在院或已出院患者的入院记录，都没有时为 null
        /// </summary>
        public PatInHospital GetAllHosPatByHosId(decimal patInHosId)
        {
            // Delegates to an InPatsBL that shares this instance's transfer and hisDataObj; it
            // checks in-hospital records before discharged ones.
            return new InPatsBL(transfer, hisDataObj).GetAllHosPatByHosId(patInHosId);
        }

        /// <summary>
        /// 按卡号、卡类型取正常卡，没有时为 null
        /// </summary>
        public OutCards GetOutCards(string outCardNo, int cardType)
        {
            return GetDALInstance<IOutCardsDAL>().SelectOutCards(outCardNo, cardType, 0);
        }

        /// <summary>
        /// 绑定该银行卡的正常门诊卡，没有时为 null
        /// </summary>
        public OutCards GetOutCardsByBankNo(string bankCardNo)
        {
            return GetDALInstance<IOutCardsDAL>().SelectOutCardsByBankCard(bankCardNo);
        }

        /// <summary>
        /// 把调用的入参记入错误日志（ERROR_LOG）
        /// </summary>
        public void AddErro(string inValue)
        {
            // Every entry uses the fixed label "AddErro" and source "FacePatComm", so only inValue
            // differs between entries.
            ZYHISDAL.ErrorLog.AddErrorLog("AddErro", inValue, "FacePatComm");
        }

        /// <summary>
        /// 按住院号查住院病人基本信息
        /// </summary>
        public DataSet InPatInfoQuery(string patInHosCode)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInfo(patInHosCode, "", "0", "0", 0);
        }

        /// <summary>
        /// “[床号]床 姓名”
        /// </summary>
        public string GetInPatBedNoAndNameByHosId(decimal patInHosId)
        {
            PatInHospital pat = GetPatInHospital(patInHosId);
            // With no admission record the bed lookup is skipped and the label shows 无, giving
            // "[无]床 " followed by the name; bed 12 and name X give "[12]床 X". The name comes from
            // a separate lookup by the same id, not from the admission record.
            Bed bed = pat == null ? null : GetDALInstance<IBedDAL>().SelectBedById(pat.BedId);
            return "[" + (bed == null ? "无" : bed.BedNo) + "]床 " + GetDALInstance<IInPatsDAL>().SelectInPatNameByHosId(patInHosId);
        }

        /// <summary>
        /// 按费用记录重算患者费用合计（预交金余额 = 预交金合计 − 费用合计）
        /// </summary>
        public bool ModiInPatPrepayLeftById(decimal patInHosId)
        {
            return GetDALInstance<IChargeDAL>().UpdatePatInHosCostsByBills(patInHosId);
        }

        /// <summary>
        /// 患者某状态（"0" 在院）的婴儿
        /// </summary>
        public DataSet GetInPatsBabyDs(decimal patInHosId, string babyStatus)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatsBabyDs(patInHosId, babyStatus);
        }

        /// <summary>
        /// 住院扩展信息，没有时为 null
        /// </summary>
        public PatInHosExtended GetPatInHosExtended(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHosExtended(patInHosId);
        }

        /// <summary>
        /// 按入院ID取住院患者信息（出生日期、电话、床位、科室…）
        /// </summary>
        public DataSet GetInPatInfoById(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatInfoById(patInHosId);
        }

        public InPats GetInPats(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPats(inPatId);
        }

        /// <summary>
        /// 系统设置的预交金下限（按病区、费别，没有设置为 0）；有担保人时为 0
        /// </summary>
        public decimal GetPrepayLimitBySysConfig(ParamPrepayLimit param)
        {
            // A non-empty guarantor id returns 0 without reading the configuration.
            if (!string.IsNullOrEmpty(param.QuaranteeId))
            {
                return 0;
            }
            // Math.Max clamps a negative configured limit to 0, so a stored -200 gives 0 while 500
            // stays 500.
            return System.Math.Max(0, GetDALInstance<IInPatsDAL>().SelectPrepayLimit(param.WardId, param.ChargeClassId));
        }

        /// <summary>
        /// 出院时间不早于 fromTime 的最近一次预约出院的出院时间，没有时为 ""
        /// </summary>
        public string GetPreLeaveRecordDate(decimal patInHosId, string fromTime)
        {
            // Convert.ToDateTime turns a null fromTime into DateTime.MinValue, so no lower bound
            // applies; it throws FormatException on text it cannot parse.
            return GetDALInstance<IOutHospitalDAL>().SelectLastPreLeaveTime(patInHosId, Convert.ToDateTime(fromTime));
        }

        /// <summary>
        /// 已入仓未出仓的静配输液标签
        /// </summary>
        public DataSet GetPatInfusionLable(decimal patInHosId)
        {
            return GetDALInstance<IOutHospitalDAL>().SelectInfusionLables(patInHosId);
        }

        /// <summary>
        /// 预约出院前的检查：出院时间之后还有费用时不能出院（返回 "fail"）；出院时间前还有未执行的医嘱执行记录时提示（返回 "ok"）。
        /// messages 为以分号隔开的原因或提示
        /// </summary>
        public string RunStoreBeforeDoOutHospitalBook(decimal inPatId, string wardId, decimal patInHosId, ref string messages, DateTime leaveTime)
        {
            IOutHospitalDAL dal = GetDALInstance<IOutHospitalDAL>();
            // Only the row count of the bills query is used, and any bill after leaveTime blocks
            // the booking before the order check runs.
            int bills = dal.SelectBillsAfter(patInHosId, leaveTime).Tables[0].Rows.Count;
            if (bills > 0)
            {
                // messages is overwritten on both paths, not appended to.
                messages = "出院时间之后还有" + bills + "笔费用，请先处理;";
                return "fail";
            }
            // Each unexecuted record adds one entry with its time as MM-dd HH:mm. Two rows give
            // "医嘱【A】03-05 08:00未执行;医嘱【B】03-05 12:00未执行;". With no rows messages becomes "" and the
            // result is still "ok".
            messages = string.Concat(dal.SelectNotExecRecordsBefore(patInHosId, leaveTime).Tables[0].Rows.Cast<DataRow>()
                .Select(r => "医嘱【" + r["ORDER_NAME"] + "】" + Convert.ToDateTime(r["FREQUENCY_TIME"]).ToString("MM-dd HH:mm") + "未执行;"));
            return "ok";
        }

        /// <summary>
        /// 预约出院：按设置检查未停长期医嘱（"1"）、未计费临时医嘱（"2"）、未完成退药（"3"），其余医嘱大类（typeNames 以外）有未发出的发药请求时为 "7"；
        /// 然后删去 typeNames 大类未发出的发药请求，患者改为预约出院（2001）、写入出院信息（失败 "4"）、写预约出院记录（失败 "5"），删去患者的未读提示。成功为 ""
        /// </summary>
        public string ExecReqOutHospital(PatInHosExtended extended, string typeNames, PreLeaveRecord preLeaveRecord, string isMustStopLongOrder,
            string isLimitNotChargeTempOrder, string isLimitNoRefundBill, ref string err)
        {
            decimal patInHosId = extended.PatInHosId;
            // The checks read through the instance's DAL, outside the Transfer built below, and
            // return at the first hit. Their order therefore decides the code: a patient with both
            // unstopped long orders and pending dispense requests gets "1".
            IOutHospitalDAL check = GetDALInstance<IOutHospitalDAL>();
            if (isMustStopLongOrder == "1" && check.SelectNotStoppedLongOrderCount(patInHosId) > 0)
            {
                return "1";
            }
            if (isLimitNotChargeTempOrder == "1" && check.SelectNotChargedTempOrderCount(patInHosId) > 0)
            {
                return "2";
            }
            if (isLimitNoRefundBill == "1" && check.SelectApplyingRefundCount(patInHosId) > 0)
            {
                return "3";
            }
            // Unlike the three flag-controlled checks above, this one always runs.
            if (check.SelectDispenseReqCount(patInHosId, typeNames, false) > 0)
            {
                return "7";
            }
            // All writes below come from DALs built on this one Transfer, and ExecuteAll is called
            // once, after the result code is known.
            ITransfer tran = new Transfer();
            IOutHospitalDAL dal = GetDALInstance<IOutHospitalDAL>(tran);
            try
            {
                dal.DeleteDispenseReq(patInHosId, typeNames);
                // The && operators short-circuit. If the status update to 2001 fails, the extended
                // info is not saved and the code is "4". The pre-leave record is inserted only
                // when both of those succeeded, and its failure gives "5".
                string code = !dal.UpdatePatStatus(patInHosId, 2001) || !dal.SavePatInHosExtended(extended) ? "4"
                    : !dal.InsertPreLeaveRecord(preLeaveRecord) ? "5" : "";
                if (code == "")
                {
                    // Messages are deleted only on full success, so a failed booking keeps the
                    // patient's unread prompts.
                    dal.DeletePatMessages(patInHosId);
                }
                // The flag is set from the code before ExecuteAll, so the queued work is finished
                // with the outcome already known.
                tran.LastOperationSuccess = code == "";
                tran.ExecuteAll();
                return code;
            }
            catch
            {
                // An exception from any write triggers RollbackTran, and the original exception is
                // rethrown to the caller.
                tran.RollbackTran();
                throw;
            }
        }
    }
}

/*
 * Creates, saves and signs outpatient prescriptions. SaveOutPrescription first calls
 * AddOutPrescriptionInfo to draw a prescription code and write the header. It then writes each
 * main order, any tooth link and the outpatient orders derived from the main orders, and
 * ProcessRegisterInfo finally marks the visit. Before signing, ProcessSpBeforeSign checks stock
 * for the prescription's status -1 main orders; PrescriptionSign then signs them, turns each
 * outpatient order into a charge row and collects stock shortages. The save path relies on
 * MainOrdersList holding at least one entry, whose register and doctor-register IDs stand for the
 * whole prescription.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISBLLComm.Order;
using ZYHISDAL;
using ZYHISDAL.Drug;
using ZYHISDAL.Order;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊处方业务
    /// </summary>
    public class OutPrescriptionBL : AbstractOutPrescription
    {
        public OutPrescriptionBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// result must have at least two slots. Slot 0 receives "OK" or "NO", and slot 1 receives
        /// the message shown to the user.
        /// </summary>
        public override void ProcessSpBeforeSign(decimal patId, string presCode, ref string[] result)
        {
            IList<decimal> unsigned = GetDALInstance<IMainOrderDAL>().SelectMainOrderIdListForPrescriptionStatus(patId, presCode, -1);
            string shortDrugs = "";
            if (unsigned.Count > 0)
            {
                IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
                // Only outpatient orders whose OrderProp is 1 are stock-checked; the others pass
                // without a stock lookup.
                foreach (OutOrders o in GetDALInstance<IOutOrderDAL>().SelectOutOrdersByMainOrderIds(string.Join(",", unsigned)).Where(o => o.OrderProp == 1))
                {
                    DrugStockSpecInfo stock = stockDAL.SelectDrugStockInfoSpec(o.ExeDeptId, o.DrugProduceId);
                    // A missing stock row counts as a shortage. For example, StockVirtual 3
                    // against a Quantity of 5 adds the order name to the list.
                    if (stock == null || stock.StockVirtual < o.Quantity)
                    {
                        shortDrugs += (shortDrugs == "" ? "" : ",") + o.OrderName;
                    }
                }
            }
            // "OK" needs both at least one main order and no shortage. An empty prescription gets
            // "NO" with its own message, which takes precedence over the stock message.
            result[0] = unsigned.Count > 0 && shortDrugs == "" ? "OK" : "NO";
            result[1] = unsigned.Count == 0 ? "处方[" + presCode + "]没有要签名的医嘱！" : shortDrugs == "" ? "" : "药品[" + shortDrugs + "]库存不足，请更换药品后再进行操作！";
        }

        public override bool PrescriptionSign(decimal patId, decimal registerId, string presCode, string prescriptionType, ref string errorMsg, string signSource,
            decimal docRegisterId, bool isSelfDeptItemDirectExe, ref List<decimal> pharmacyOrderIds, string isEmergency, string isPrint, bool isAutoSend)
        {
            // The signing is done by the data layer and returns the IDs of the main orders it
            // signed. An empty list means there was nothing to sign, and the method stops before
            // any charging.
            IList<decimal> signed = GetDALInstance<IMainOrderDAL>().SignPrescription(patId, presCode, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
            if (signed.Count == 0)
            {
                errorMsg = "处方[" + presCode + "]没有要签名的医嘱！";
                return false;
            }
            AbstractOutOrderBL outOrderBL = OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(transfer, hisDataObj);
            string shortDrugs = "";
            foreach (OutOrders o in GetDALInstance<IOutOrderDAL>().SelectOutOrdersByMainOrderIds(string.Join(",", signed)))
            {
                ParamOutOrderChargeTemp param = new ParamOutOrderChargeTemp { OutOrderId = o.OutOrderId, OutOrder = o };
                // An order is marked as already executed only when self-department direct
                // execution is requested and the order's executing department is the signing
                // user's department.
                param.OutOrderChargeTemp.IsExec = isSelfDeptItemDirectExe && o.ExeDeptId == hisDataObj.DeptId;
                string drugCode = "";
                // OutOrdersToChargeTemp reports a shortage by filling drugCode. An empty code
                // means the charge row was written, and its AutoId is collected for the caller.
                outOrderBL.OutOrdersToChargeTemp(param, ref drugCode);
                if (drugCode != "")
                {
                    shortDrugs += (shortDrugs == "" ? "" : ",") + drugCode;
                }
                else
                {
                    // pharmacyOrderIds must be non-null, because the method appends to it rather
                    // than creating it.
                    pharmacyOrderIds.Add(param.OutOrderChargeTemp.AutoId);
                }
            }
            // The exception comes only after every order has been processed, so one message lists
            // all short drugs. Nothing in this method reverses the signing or the charge rows
            // already written.
            if (shortDrugs != "")
            {
                throw new Exception("药品[" + shortDrugs + "]库存不足，请更换药品后再进行操作！");
            }
            return true;
        }

        public override DataSet SelectDocRegisterId(string docSysId, decimal registerId)
        {
            return GetDALInstance<IDocRegisterDAL>().SelectDocRegisterId(docSysId, registerId);
        }

        public override string AddOutPrescriptionInfo(ParamMainOrders param)
        {
            // The prescription code comes from the PRES_CODE serial, and each call consumes a new
            // number.
            string presCode = GetDALInstance<ICreateSerial>().GetNewSerial("PRES_CODE").ToString();
            // The first main order supplies the register and doctor-register IDs, so an empty
            // MainOrdersList throws here.
            MainOrders first = param.MainOrdersList[0];
            OutPrescriptionInfo info = new OutPrescriptionInfo
            {
                PresCode = presCode, PatId = param.PatId, CardId = param.CardId, RegisterId = first.RegisterId, DocRegisterId = first.DocRegisterId,
                PrescriptionType = param.PrescriptionType, PrescriptionStatus = -1, PresCustomClassId = param.PresCustomClassId,
                PrescriptionMemo = param.PrescriptionMemo, SufferData = param.SufferData, PrintCount = param.PrintCount, SymptomId = param.SymptomId,
                SymptomName = param.SymptomName, DiseaseSummary = param.DiseaseSummary, AgentName = param.AgentName, AgentIDCard = param.AgentIDCard,
                DocSysId = hisDataObj.UserSysId, DeptId = hisDataObj.DeptId, HospitalId = hisDataObj.HospitalId, CreateTime = hisDataObj.DateTimeNow,
                DiagnoseIdWestMed = -1, DiagnoseNameWestMed = "", DiagnoseIdChinMed = -1, DiagnoseNameChinMed = "",
                UsageId = param.UsageId ?? "", UsageMemo = param.UsageMemo, SetCount = param.SetCount, SetCountPerDay = param.SetCountPerDay,
                DecoctWithWater = param.DecoctWithWater, DecoctingMethodId = param.DecoctingMethodId, OintmentSideTypeId = param.OintmentSideTypeId,
                OintmentSideMemo = param.OintmentSideMemo, PatWeight = param.PatWeight, AgentPhone = param.AgentPhone
            };
            // The first entry of Diagnose becomes the western main diagnosis, and the remaining
            // entries are joined with commas. For example, {101:A, 102:B, 103:C} gives 101/A as
            // the main diagnosis, with "102,103" and "B,C" as the others.
            if (param.Diagnose != null && param.Diagnose.Count > 0)
            {
                info.DiagnoseIdWestMed = param.Diagnose.Keys.First();
                info.DiagnoseNameWestMed = param.Diagnose.Values.First();
                info.OtherDiagnoseIds = string.Join(",", param.Diagnose.Keys.Skip(1));
                info.OtherDiagnoseNames = string.Join(",", param.Diagnose.Values.Skip(1));
            }
            // Only the first Chinese-medicine diagnosis is kept; any further entries are ignored.
            if (param.ChinaDiagnose != null && param.ChinaDiagnose.Count > 0)
            {
                info.DiagnoseIdChinMed = param.ChinaDiagnose.Keys.First();
                info.DiagnoseNameChinMed = param.ChinaDiagnose.Values.First();
            }
            GetDALInstance<IMainOrderDAL>().InsertOutPrescriptionInfo(info);
            // A null ointment-side list is treated as empty. Each side row is keyed by the new
            // prescription code.
            foreach (OutPrescriptionOintmentSide side in param.ListOintmentSides ?? new List<OutPrescriptionOintmentSide>())
            {
                GetDALInstance<IOutPrescriptionInfoDAL>().InsertOutPrescriptionOintmentSide(presCode, side);
            }
            //处方号记到处方的各主医嘱上
            foreach (MainOrders mainOrders in param.MainOrdersList)
            {
                // Only the in-memory objects change here. Callers that write the main orders
                // afterwards, as SaveOutPrescription does, carry the code to the database.
                mainOrders.PresCode = presCode;
            }
            return presCode;
        }

        public override string SaveOutPrescription(ParamMainOrders param, string isCreateReqForm)
        {
            IMainOrderDAL mainOrderDAL = GetDALInstance<IMainOrderDAL>();
            ICreateSerial serial = GetDALInstance<ICreateSerial>();
            // The header is written first, so the prescription code exists before any main order
            // is inserted.
            string presCode = AddOutPrescriptionInfo(param);
            Dictionary<decimal, decimal> groups = new Dictionary<decimal, decimal>();
            foreach (MainOrders m in param.MainOrdersList)
            {
                // An ID of zero or less marks a new main order. It gets a fresh OUT_ORDER_ID
                // serial and the next main order number after the patient card's current maximum.
                if (m.MainOrderId <= 0)
                {
                    m.MainOrderId = serial.GetNewSerial("OUT_ORDER_ID");
                    m.MainOrderNo = mainOrderDAL.SelectMaxMainOrderNo(param.PatId, param.CardId) + 1;
                }
                // Orders are regrouped when old group IDs are not reused, or when an order has no
                // group yet. Orders that shared an old OrderMainId share one new serial. For
                // example, old IDs 0, 0 and 5 produce two new group IDs, and the first two orders
                // share one.
                if (!param.IsUseOldOrderMainId || m.OrderMainId <= 0)
                {
                    if (!groups.ContainsKey(m.OrderMainId))
                    {
                        groups[m.OrderMainId] = serial.GetNewSerial("OUT_ORDER_MAIN_ID");
                    }
                    m.OrderMainId = groups[m.OrderMainId];
                }
                m.PresCode = presCode;
                mainOrderDAL.InsertMainOrder(m);
                // The tooth link is written only when a tooth ID is given. It is written after
                // InsertMainOrder, so it can carry the final MainOrderId.
                if (m.MainOrdersVsToothList != null && !string.IsNullOrEmpty(m.MainOrdersVsToothList.ToothId))
                {
                    m.MainOrdersVsToothList.MainOrderId = m.MainOrderId;
                    m.MainOrdersVsToothList.CreateTime = hisDataObj.DateTimeNow;
                    mainOrderDAL.InsertMainOrdersVsTooth(m.MainOrdersVsToothList);
                }
            }
            param.DocRegisterId = param.MainOrdersList[0].DocRegisterId;
            // Diagnoses are stored through FaceOutPrescription only when some are present and
            // either saving is requested or SaveType is 1.
            if (param.Diagnose != null && param.Diagnose.Count > 0 && (param.IsNeedSaveDiagnosis || param.SaveType == 1))
            {
                new FaceOutPrescription(transfer, hisDataObj).ProcessDiagnose(param);
            }
            IOutOrderDAL outOrderDAL = GetDALInstance<IOutOrderDAL>();
            // Outpatient order numbers continue from the current maximum for the patient card. For
            // example, a maximum of 7 with three orders gives 8, 9 and 10. The IDs come from the
            // same OUT_ORDER_ID serial as new main orders.
            decimal outOrderNo = outOrderDAL.SelectMaxOutOrderNo(param.PatId, param.CardId);
            foreach (OutOrders o in OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(transfer, hisDataObj).CreateOutOrdersModelForAddOutOrdersByMainOrders(param.MainOrdersList))
            {
                o.OutOrderId = serial.GetNewSerial("OUT_ORDER_ID");
                o.OutOrderNo = ++outOrderNo;
                o.InputDeptId = hisDataObj.DeptId;
                outOrderDAL.InsertOutOrders(o);
            }
            ProcessRegisterInfo(param, presCode);
            return presCode;
        }

        public override void ProcessRegisterInfo(ParamMainOrders param, string presCode)
        {
            // The register of the first main order is set to status 1, and the patient's latest
            // prescription code is recorded with the current time.
            GetDALInstance<IRegisterDAL>().UpdateRegisterStatus(param.MainOrdersList[0].RegisterId, 1);
            GetDALInstance<IMainOrderDAL>().SavePatPresCode(param.PatId, presCode, hisDataObj.DateTimeNow);
        }

        public override IList<decimal> GetMainOrderIdListForPrescriptionStatus(decimal patId, string presCode, int prescriptionStatus)
        {
            IMainOrderDAL dal = GetDALInstance<IMainOrderDAL>();
            // Here -1 selects every main order of the prescription whatever its status.
            // ProcessSpBeforeSign, by contrast, passes -1 directly to the DAL status query.
            return prescriptionStatus == -1 ? dal.SelectMainOrderIdListByPresCode(patId, presCode) : dal.SelectMainOrderIdListForPrescriptionStatus(patId, presCode, prescriptionStatus);
        }
    }
}

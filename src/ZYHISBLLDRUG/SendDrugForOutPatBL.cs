/*
 * Runs the outpatient dispensing steps for PharmacyOutReq lists. ProcessReq checks pharmacy stock
 * per drug charge and throws when it is short. CreateOutPharmacyBill splits the requests into one
 * bill per invoice, and ProcessInvoice sets each bill's print flag. SaveOutPharmacyBill writes
 * each bill and its batch details through FacePharmacyComm's stock reduction, then deletes the
 * requests it handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.Drug;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 门诊发药业务
    /// </summary>
    public class SendDrugForOutPatBL : AbstractSendDrugForOutPatBL
    {
        public SendDrugForOutPatBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public override void ProcessReq(IList<PharmacyOutReq> reqs)
        {
            IDrugPriceDAL priceDAL = GetDALInstance<IDrugPriceDAL>();
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
            // Requests for the same charge item in the same pharmacy are summed. For example, 3
            // and 4 against a stock of 6 throw.
            foreach (IGrouping<string, PharmacyOutReq> drug in reqs.GroupBy(r => r.PharmacyId + "|" + r.DrugChargeId))
            {
                PharmacyOutReq req = drug.First();
                DrugPrice price = priceDAL.GetDrugPriceById(req.DrugChargeId);
                if (price == null)
                {
                    throw new Exception("药品价格 " + req.DrugChargeId.ToString("G0") + " 不存在！");
                }
                // Stock counts only rows in the price's package unit, summed across every batch.
                decimal stock = stockDAL.SelectPharmacyDrugStock(req.PharmacyId, price.DrugSpecId).Where(s => s.PackageUnitId == price.PackageUnitId).Sum(s => s.Quantity);
                if (stock < drug.Sum(r => r.Quantity))
                {
                    throw new Exception(price.ChargeName + " 库存不足！");
                }
            }
        }

        public override IDictionary<decimal, ParamSavePharmacyOut> CreateOutPharmacyBill(IList<PharmacyOutReq> reqs, ParamSendDrugOut param)
        {
            // Each invoice group becomes one bill, and every bill shares the same param object.
            return reqs.GroupBy(r => r.InvoiceId).ToDictionary(g => g.Key, g => new ParamSavePharmacyOut { ReqList = g.ToList(), SendParam = param });
        }

        public override void ProcessInvoice(IDictionary<decimal, ParamSavePharmacyOut> bills, string isPrint)
        {
            foreach (ParamSavePharmacyOut bill in bills.Values)
            {
                // Only "1" turns printing on; null or any other text turns it off.
                bill.IsPrint = isPrint == "1";
            }
        }

        public override bool SaveOutPharmacyBill(IDictionary<decimal, ParamSavePharmacyOut> bills)
        {
            IPharmacyOutReqDAL reqDAL = GetDALInstance<IPharmacyOutReqDAL>();
            IDrugPriceDAL priceDAL = GetDALInstance<IDrugPriceDAL>();
            // FacePharmacyComm is built on this object's transfer and hisDataObj.
            FacePharmacyComm pharmacy = new FacePharmacyComm(transfer, hisDataObj);
            foreach (ParamSavePharmacyOut bill in bills.Values)
            {
                // The bill header is taken from the first request; groups built by
                // CreateOutPharmacyBill always contain at least one request.
                bill.OutPharmacyId = reqDAL.InsertOutPharmacy(bill.ReqList[0], bill.SendParam.SenderId, hisDataObj.WorkStationId, hisDataObj.DateTimeNow, hisDataObj.HospitalId);
                foreach (PharmacyOutReq req in bill.ReqList)
                {
                    decimal price = priceDAL.GetDrugPriceById(req.DrugChargeId).Price;
                    // ReduceStore returns one pair per batch it drew from, and each pair becomes a
                    // detail row, so one request can produce several rows at the same unit price.
                    foreach (KeyValuePair<decimal, decimal> batch in pharmacy.ReduceStore(req.PharmacyId, req.DrugChargeId, req.Quantity, false))
                    {
                        reqDAL.InsertOutPharmacyDetail(bill.OutPharmacyId, req.DrugChargeId, batch.Key, batch.Value, price);
                    }
                    // A request is deleted only after its detail rows have been written.
                    reqDAL.DeletePharmacyOutReq(req.ReqId);
                }
                if (bill.IsPrint)
                {
                    reqDAL.UpdateOutPharmacyPrinted(bill.OutPharmacyId);
                }
            }
            // The shown path either returns true or throws.
            return true;
        }
    }
}

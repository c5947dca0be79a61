/*
 * Turns outpatient main orders into per-charge detail orders and moves one detail at a time into
 * the temporary outpatient charge table, reserving drug stock on the way. A drug main order
 * (OrderProp 1) maps to a single detail, while any other order is expanded through its charge
 * price rows. OutOrdersToChargeTemp relies on the caller's ParamOutOrderChargeTemp: it caches
 * charge classes there and fills its temporary charge object in place before saving it. The class
 * also issues prescription codes and tells whether a charge class settles through an outpatient
 * network.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISDAL;
using ZYHISDAL.COMM;
using ZYHISDAL.DICT;
using ZYHISDAL.Drug;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 门诊医嘱业务
    /// </summary>
    public class OutOrderBL : AbstractOutOrderBL
    {
        public OutOrderBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 为患者生成新的处方号（序列 PRES_CODE）
        /// </summary>
        public bool CreatePresCode(decimal outPatId)
        {
            // Each call draws a new value from the PRES_CODE serial, so a failed save still
            // consumes a number.
            decimal presCode = GetDALInstance<ICreateSerial>().GetNewSerial("PRES_CODE");
            return GetDALInstance<IMainOrderDAL>().SavePatPresCode(outPatId, presCode.ToString(), hisDataObj.DateTimeNow);
        }

        /// <summary>
        /// Non-drug orders yield one detail per charge price row, so an order with no rows yields
        /// none; example: main quantity 2 and row QUANTITY 3 give a detail quantity of 6.
        /// </summary>
        public override IList<OutOrders> CreateOutOrdersModelForAddOutOrdersByMainOrders(IList<MainOrders> mainOrdersList)
        {
            IChargePriceDAL chargePriceDAL = GetDALInstance<IChargePriceDAL>();
            List<OutOrders> list = new List<OutOrders>();
            foreach (MainOrders m in mainOrdersList)
            {
                if (m.OrderProp == 1)
                {
                    list.Add(ToOutOrders(m, m.OrderId, m.OrderName, m.Price, m.Quantity, m.Unit, m.Spec, m.ChargeType));
                    continue;
                }
                foreach (DataRow r in chargePriceDAL.SelectChargePriceByOrderId(m.OrderId).Tables[0].Rows)
                {
                    list.Add(ToOutOrders(m, Convert.ToDecimal(r["CHARGE_ID"]), r["CHARGE_NAME"].ToString(), Convert.ToDecimal(r["PRICE"]),
                        m.Quantity * Convert.ToDecimal(r["QUANTITY"]), r["MEASURE_UNIT_NAME"].ToString(), r["SPEC"].ToString(), Convert.ToInt32(r["CHARGE_TYPE"])));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns true with drugCode set when a drug lacks stock, and otherwise the result of the
        /// save, so callers must check drugCode to tell a shortage from success.
        /// </summary>
        public override bool OutOrdersToChargeTemp(ParamOutOrderChargeTemp param, ref string drugCode)
        {
            OutOrders o = param.OutOrder;
            drugCode = "";
            // An unknown charge class throws before any stock is reserved or row written; a known
            // one is cached in the caller's dictionary so later details with the same class skip
            // the lookup.
            if (!param.DictChargeClass.ContainsKey(o.ChargeClassId))
            {
                ChargeClassFull chargeClass = GetDALInstance<IChargeClassDAL>().SelectChargeClassFull(o.ChargeClassId);
                if (chargeClass == null)
                {
                    throw new Exception("患者医嘱信息中的费别错误");
                }
                param.DictChargeClass.Add(o.ChargeClassId, chargeClass);
            }
            OutOrderChargeTmp tmp = param.OutOrderChargeTemp;
            if (o.OrderProp == 1)
            {
                IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
                DrugStockSpecInfo stock = stockDAL.SelectDrugStockInfoSpec(o.ExeDeptId, o.DrugProduceId);
                // Example: virtual stock 5 against quantity 8 is a shortage; the drug code, or the
                // order name when the execution department has no stock record, is handed back and
                // nothing is written.
                if (stock == null || stock.StockVirtual < o.Quantity)
                {
                    drugCode = stock == null ? o.OrderName : stock.DrugCode;
                    return true;
                }
                // Reserves the drug by lowering virtual stock by the order quantity before the
                // charge row is saved; IsStore marks the row as holding that reservation.
                stockDAL.UpdateStockVirtual(o.ExeDeptId, o.DrugProduceId, -o.Quantity);
                tmp.IsStore = true;
            }
            OutPAT pat = new ZYHISBLLComm.Out.OutPatBL(transfer, hisDataObj).GetSingleOutPATById(o.PatId);
            // A patient that cannot be found gets patient type -1, which also feeds the
            // preferential price lookup below.
            tmp.PatTypeId = pat == null ? -1 : pat.PatTypeId;
            tmp.PatId = o.PatId;
            tmp.CardId = o.CardId;
            tmp.RegisterId = o.RegisterId;
            tmp.OrderMainId = o.OrderMainId;
            // The temp row's OrderId is the detail's OutOrderId, while ChargeId takes the detail's
            // OrderId, which holds the charge item ID.
            tmp.OrderId = o.OutOrderId;
            tmp.OrderNo = o.OutOrderNo;
            tmp.ChargeId = o.OrderId;
            tmp.ChargeType = o.ChargeType;
            tmp.ChargeClassId = o.ChargeClassId;
            tmp.SelfBurdenRatio = o.SelfBurdenRatio;
            tmp.Quantity = o.Quantity;
            tmp.Unit = o.Unit;
            tmp.Spec = o.Spec;
            tmp.Price = o.Price;
            // Rounded to two places with Math.Round's default to-even rule: 3.333 × 3 = 9.999
            // becomes 10.00, and 0.125 becomes 0.12.
            tmp.Amount = Math.Round(o.Price * o.Quantity, 2);
            // The caller decides through IsCanReGetPrefer whether the discount is recomputed from
            // item, price, quantity and patient type or taken from the PreferAmount1 it supplied.
            if (tmp.IsCanReGetPrefer)
            {
                PreferentialSingleItemModel item = new PreferentialSingleItemModel { ItemId = o.OrderId, Price = o.Price, Quantity = o.Quantity, PatTypeId = tmp.PatTypeId };
                tmp.PreferentialAmount = new FacePrefer(transfer, hisDataObj).GetSinglePreferentialPrice(item, 1).TotalPreferAmount;
            }
            else
            {
                tmp.PreferentialAmount = tmp.PreferAmount1;
            }
            // Net amount due, e.g. 10.00 minus a 1.50 discount gives 8.50.
            tmp.GetAmount = tmp.Amount - tmp.PreferentialAmount;
            tmp.Dose = o.Dose;
            tmp.DoseUnit = o.DoseUnit;
            tmp.UsageId = o.UsageId;
            tmp.FrequencyId = o.FrequencyId;
            tmp.DocSysId = o.DocSysId;
            tmp.BillDeptId = o.BillDeptId;
            tmp.ExeDeptId = o.ExeDeptId;
            tmp.PresCode = o.PresCode;
            tmp.Id1 = o.Id1;
            tmp.Id2 = o.Id2;
            tmp.Col1 = o.Col1;
            tmp.Col2 = o.Col2;
            tmp.IsDoc = true;
            tmp.HospitalId = o.HospitalId;
            // Operator and creation time come from the session, not from the order.
            tmp.OperatorId = hisDataObj.UserSysId;
            tmp.CreateTime = hisDataObj.DateTimeNow;
            return new FaceOutFee(transfer, hisDataObj).SaveOutOrderChargeTmp(tmp);
        }

        /// <summary>
        /// 主医嘱的一个计价项目
        /// </summary>
        private static OutOrders ToOutOrders(MainOrders m, decimal orderId, string orderName, decimal price, decimal quantity, string unit, string spec, int chargeType)
        {
            // Amount here is price times quantity without rounding, unlike the temp charge; the
            // Id1, Id2, Col1 and Col2 slots start at -1 and empty strings.
            return new OutOrders
            {
                MainOrderId = m.MainOrderId, OrderMainId = m.OrderMainId, PatId = m.PatId, CardId = m.CardId, RegisterId = m.RegisterId,
                DocRegisterId = m.DocRegisterId, PresCode = m.PresCode, OrderId = orderId, OrderName = orderName, OrderProp = m.OrderProp,
                OrderStatus = m.OrderStatus, OrderSource = m.OrderSource, DaysCount = m.DaysCount, Price = price, Quantity = quantity,
                Amount = price * quantity, Unit = unit, Spec = spec, ChargeType = chargeType, ChargeClassId = m.ChargeClassId,
                SelfBurdenRatio = m.SelfBurdenRatio, SkinTest = m.SkinTest, SkinTestTypeId = m.SkinTestTypeId, Speed = m.Speed, SpeedText = m.SpeedText,
                Dose = m.Dose, DoseUnit = m.DoseUnit, UsageId = m.UsageId, FrequencyId = m.FrequencyId, UsagesForHerbalId = m.UsagesForHerbalId,
                RecipeId = m.RecipeId, DrugProduceId = m.DrugProduceId, DrugSelectType = m.DrugSelectType, SetCount = m.SetCount,
                BillDeptId = m.BillDeptId, ExeDeptId = m.ExeDeptId, ExeSysId = m.ExeSysId, ExeTime = m.ExeTime, DocSysId = m.DocSysId,
                SignDeptId = m.SignDeptId, SignSysId = m.SignSysId, SignTime = m.SignTime, StopTime = m.StopTime, StopDocId = m.StopDocId,
                StopDeptId = m.StopDeptId, Memo = m.Memo, HospitalId = m.HospitalId, CreateTime = m.CreateTime, IsSeriousIllness = m.IsSeriousIllness,
                Id1 = -1, Id2 = -1, Col1 = "", Col2 = ""
            };
        }

        /// <summary>
        /// 费别是否门诊联网结算：其联网病人类别存在且为门诊联网
        /// </summary>
        public bool CheckChargeClassIsNetWork(int chargeClassId)
        {
            // False when the class is missing or has no networked patient class (ID 0 or below);
            // true only when that networked class exists and is marked for outpatients.
            ChargeClassFull chargeClass = GetDALInstance<IChargeClassDAL>().SelectChargeClassFull(chargeClassId);
            if (chargeClass == null || chargeClass.NetworkingPatClassId <= 0)
            {
                return false;
            }
            NetWorkingPatClass netClass = GetDALInstance<INetWorkingPatClassDAL>().SelectNetWorkingPatClass(chargeClass.NetworkingPatClassId);
            return netClass != null && netClass.IsOut;
        }
    }
}

/*
 * Deducts a requested quantity of one drug price's package from a pharmacy's stock rows and
 * returns how much came from each row. It reads the price to find the spec and package unit, then
 * keeps the pharmacy's rows with that unit and a positive quantity. If their total is short it
 * refuses the whole request; otherwise it takes from the rows in the order the DAL returns them
 * until the quantity is used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISDAL.Drug;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 药房库存公共业务
    /// </summary>
    public class FacePharmacyComm : AbstractBLL
    {
        public FacePharmacyComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按批次先进先出减药房库存（药品价格 drugPriceId 的规格与包装单位），返回（库存ID，数量）；
        /// notStore 为不管理库存的药，不减库存，整数记在库存ID 0 下；库存不足时抛出
        /// </summary>
        public IDictionary<decimal, decimal> ReduceStore(string pharmacyId, decimal drugPriceId, decimal quantity, bool notStore)
        {
            Dictionary<decimal, decimal> taken = new Dictionary<decimal, decimal>();
            if (notStore)
            {
                // Drugs without stock management skip every query and record the full quantity
                // under key 0.
                taken[0] = quantity;
                return taken;
            }
            DrugPrice price = GetDALInstance<IDrugPriceDAL>().GetDrugPriceById(drugPriceId);
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
            IList<PharmacyDrugStock> stocks = price == null ? new List<PharmacyDrugStock>() : stockDAL.SelectPharmacyDrugStock(pharmacyId, price.DrugSpecId)
                .Where(s => s.PackageUnitId == price.PackageUnitId && s.Quantity > 0).ToList();
            // The shortage check runs before any update, so a short request changes no stock. A
            // missing price gives an empty list, which throws for any positive quantity.
            if (stocks.Sum(s => s.Quantity) < quantity)
            {
                throw new Exception("药房库存不足！");
            }
            // TakeWhile reads the captured quantity as it shrinks, so the loop stops once it
            // reaches 0. Rows of 3 and 5 with quantity 6 take 3, then 3, leaving 2 in the second
            // row.
            foreach (PharmacyDrugStock stock in stocks.TakeWhile(s => quantity > 0))
            {
                decimal take = Math.Min(quantity, stock.Quantity);
                // The taken amount is passed as a negative delta.
                stockDAL.UpdateDrugStockQuantity(stock.Id, -take);
                taken[stock.Id] = take;
                quantity -= take;
            }
            return taken;
        }
    }
}

/*
 * Reads and writes the order dictionary and its link tables through the base class's Query, Scalar
 * and Insert helpers. Lookups take one row by ID, count the rows that share a code, or find the
 * highest numeric code. The mapping lookups take comma-separated center IDs. Each insert reports
 * success as a result above zero.
 */
using System;
using System.Collections.Generic;
using ZYHISModel;
using ZYHISModel.MCU;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class DictOrdersDAL : AbstractDAL, IDictOrdersDAL
    {
        public DictOrdersDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DictOrders SelectDictOrders(decimal orderId)
        {
            return First<DictOrders>(Query("SELECT * FROM DICT_ORDERS WHERE ORDER_ID = @p0", orderId));
        }

        public bool InsertDictOrders(DictOrders dictOrders)
        {
            return Insert("DICT_ORDERS", dictOrders) > 0;
        }

        public bool InsertOrderVsCharge(OrderVsCharge orderVsCharge)
        {
            return Insert("ORDER_VS_CHARGE", orderVsCharge) > 0;
        }

        public int SelectOrderCodeCount(string orderCode)
        {
            // COUNT(*) comes back as an object, so it is converted here; 0 means no order uses the
            // code yet.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM DICT_ORDERS WHERE ORDER_CODE = @p0", orderCode));
        }

        public IList<OrderVsMcuOrders> SelectOrderVsMcuOrders(string centerOrderIds)
        {
            // ",-1" is appended to the caller's IDs before IdList builds the IN list, so "5,7"
            // becomes "5,7,-1" and -1 is among the values even when the input is empty.
            return ToList<OrderVsMcuOrders>(Query("SELECT * FROM ORDER_VS_MCU_ORDERS WHERE CENTER_ORDER_ID IN (" + IdList(centerOrderIds + ",-1") + ")"));
        }

        public IList<ChargeVsMcuCharges> SelectChargeVsMcuCharges(string centerChargeIds)
        {
            return ToList<ChargeVsMcuCharges>(Query("SELECT * FROM CHARGE_VS_MCU_CHARGES WHERE CENTER_CHARGE_ID IN (" + IdList(centerChargeIds + ",-1") + ")"));
        }

        public bool InsertOrderVsMcuOrders(OrderVsMcuOrders item)
        {
            return Insert("ORDER_VS_MCU_ORDERS", item) > 0;
        }

        public bool InsertChargeVsMcuCharges(ChargeVsMcuCharges item)
        {
            return Insert("CHARGE_VS_MCU_CHARGES", item) > 0;
        }

        public decimal SelectMaxOrderCode()
        {
            // GLOB '[0-9]*' keeps only codes whose first character is a digit, and CAST plus MAX
            // pick the largest; for example, codes "12", "9" and "A3" give 12.
            object code = Scalar("SELECT MAX(CAST(ORDER_CODE AS INTEGER)) FROM DICT_ORDERS WHERE ORDER_CODE GLOB '[0-9]*'");
            // A null or DBNull result is mapped to -1 here and never reaches Convert.ToDecimal, so
            // a table with no digit-led code reads as -1.
            return code == null || code == DBNull.Value ? decimal.MinusOne : Convert.ToDecimal(code);
        }
    }
}

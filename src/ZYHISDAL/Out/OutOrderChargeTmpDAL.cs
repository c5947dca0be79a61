using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊临时收费（OUT_ORDER_CHARGE_TMP）
    /// </summary>
    public class OutOrderChargeTmpDAL : AbstractDAL, IOutOrderChargeTmpDAL
    {
        public OutOrderChargeTmpDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertOutOrderChargeTmp(OutOrderChargeTmp chargeTmp)
        {
            return Insert("OUT_ORDER_CHARGE_TMP", chargeTmp);
        }

        public IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByPatId(decimal patId, decimal id1)
        {
            return ToList<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0 AND ID1 = @p1 AND IS_INVALID = 0 ORDER BY AUTO_ID", patId, id1));
        }

        public OutOrderChargeTmp SelectOutOrderChargeTmpById(decimal autoId)
        {
            return First<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE AUTO_ID = @p0", autoId));
        }

        public bool DeleteOutOrderChargeTmpById(decimal autoId)
        {
            return Execute("DELETE FROM OUT_ORDER_CHARGE_TMP WHERE AUTO_ID = @p0", autoId) > 0;
        }

        public bool DeleteOutOrderChargeTmpsByPatId(decimal patId, string id1, string hospitalId)
        {
            return Execute("DELETE FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0 AND ID1 = @p1 AND HOSPITAL_ID = @p2", patId, id1, hospitalId) > 0;
        }

        public bool DeleteOutOrderChargeTmpsByPatId_ByAutoId(decimal patId, string autoIds, string hospitalId)
        {
            return Execute("DELETE FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0 AND HOSPITAL_ID = @p2"
                + " AND instr(',' || @p1 || ',', ',' || AUTO_ID || ',') > 0", patId, autoIds, hospitalId) > 0;
        }

        public IList<OutOrderChargeTmp> SelectOutOrderChargeTmpsByOrderIds(string orderIds)
        {
            return ToList<OutOrderChargeTmp>(Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE instr(',' || @p0 || ',', ',' || ORDER_ID || ',') > 0 ORDER BY AUTO_ID", orderIds));
        }

        public DataSet SelectOutOrderChargeTmpDs(string autoIds, string presCode)
        {
            return Query("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE instr(',' || @p0 || ',', ',' || AUTO_ID || ',') > 0 AND (@p1 = '' OR PRES_CODE = @p1)"
                + " ORDER BY AUTO_ID", autoIds, presCode);
        }
    }
}

/*
 * Exposes drug dictionary, price and stock lookups through IDrugDAL and IDrugStockDAL. Most
 * methods pass their arguments straight through and return the DAL result. GetDrugPriceById throws
 * when nothing is found. GetDrugProduceIdForReduce turns a stock existence check into a deduction
 * map.
 */
using System;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYHISModel.DICT;
using System.Collections.Generic;
using System.Data;
using ZYHISDAL.Drug;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 药品信息
    /// </summary>
    public class FaceDrugInfo : AbstractBLL
    {
        public FaceDrugInfo(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceDrugInfo(ZYUtilTools.ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 药品的自定义分类（患者用药权限按它过滤），没有时为 ""
        /// </summary>
        public string getDrugPermissionAndCustomClassIficationSimpleCall(string drugId)
        {
            // decimal.Parse throws on null or non-numeric drugId instead of returning "".
            return GetDALInstance<IDrugDAL>().SelectCustomClassificationId(decimal.Parse(drugId));
        }
    

        /// <summary>
        /// 药品价格（药品医嘱的计价ID）
        /// </summary>
        public DrugPrice GetDrugPriceById(decimal drugPriceId)
        {
            DrugPrice price = GetDALInstance<IDrugDAL>().SelectDrugPriceById(drugPriceId);
            // Unlike GetDrugById, a missing row is an error here, not a null result.
            if (price == null)
            {
                throw new Exception("获取药品价格信息失败！");
            }
            return price;
        }

        /// <summary>
        /// 药品字典信息，没有时为 null
        /// </summary>
        public DrugInfo GetDrugById(decimal drugId)
        {
            return GetDALInstance<IDrugDAL>().SelectDrugById(drugId);
        }

        /// <summary>
        /// 规格在执行科室的当前价格，没有时为 -1
        /// </summary>
        public decimal GetNewDrugPrice(int chargeType, decimal drugSpecId, string exeDeptId)
        {
            return GetDALInstance<IDrugDAL>().SelectNewDrugPrice(chargeType, drugSpecId, exeDeptId);
        }
    

        /// <summary>
        /// 开药时要减库存的药品规格：库房有该规格（drugType 1 按厂家价，其他按规格）时为 {该规格: 数量}，没有时为空
        /// </summary>
        public Dictionary<decimal, decimal> GetDrugProduceIdForReduce(string storageId, decimal drugProduceId, decimal quantity, int drugType)
        {
            IDrugStockDAL dal = GetDALInstance<IDrugStockDAL>();
            Dictionary<decimal, decimal> reduce = new Dictionary<decimal, decimal>();
            // drugType 1 checks firm-price stock and any other value checks spec stock. Only the
            // row's existence is tested; stock quantity is not compared with quantity.
            if (drugType == 1 ? dal.SelectDrugStockInfoFirm(storageId, drugProduceId) != null : dal.SelectDrugStockInfoSpec(storageId, drugProduceId) != null)
            {
                // The map holds at most this one entry. For example, id 88 with quantity 3 gives
                // {88: 3}.
                reduce[drugProduceId] = quantity;
            }
            return reduce;
        }

        /// <summary>
        /// 科室有库存的某药品规格按最新厂家价的开药信息，没有时为 null
        /// </summary>
        public DrugStockFirmInfo GetDrugStockInfoFirm(string deptId, decimal drugSpecId)
        {
            return GetDALInstance<IDrugStockDAL>().SelectDrugStockInfoFirm(deptId, drugSpecId);
        }

        /// <summary>
        /// 药房中药品规格的各批库存：ID、BATCH_NO、QUANTITY、RETAIL_PRICE（药品选择方式不影响）
        /// </summary>
        public DataSet GetDrugBatchInfo(ParamQueryBath param, int drugType)
        {
            return GetDALInstance<IDrugStockDAL>().SelectDrugBatchInfo(param.drugSpecId, param.DeptId, param.IsBathZero);
        }

        /// <summary>
        /// 处方中不在医保网内的药品（ORDER_NAME）
        /// </summary>
        public DataSet getOutNetworkSpecialDrugInfo(string presCode)
        {
            return GetDALInstance<ZYHISDAL.Order.IMainOrderDAL>().SelectOutNetworkDrugs(presCode);
        }
    }
}

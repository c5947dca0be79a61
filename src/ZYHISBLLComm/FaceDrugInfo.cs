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
            return GetDALInstance<IDrugDAL>().SelectCustomClassificationId(decimal.Parse(drugId));
        }
    

        /// <summary>
        /// 药品价格（药品医嘱的计价ID）
        /// </summary>
        public DrugPrice GetDrugPriceById(decimal drugPriceId)
        {
            DrugPrice price = GetDALInstance<IDrugDAL>().SelectDrugPriceById(drugPriceId);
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
        /// 开药时要减库存的药品：库房有该药品价格（drugType 1）或药品规格（其他）时为 {该ID: 数量}，没有时为空
        /// </summary>
        public Dictionary<decimal, decimal> GetDrugProduceIdForReduce(string storageId, decimal drugProduceId, decimal quantity, int drugType)
        {
            IDrugStockDAL dal = GetDALInstance<IDrugStockDAL>();
            Dictionary<decimal, decimal> reduce = new Dictionary<decimal, decimal>();
            if (drugType == 1 ? dal.SelectDrugStockInfoFirm(storageId, drugProduceId) != null : dal.SelectDrugStockInfoSpec(storageId, drugProduceId) != null)
            {
                reduce[drugProduceId] = quantity;
            }
            return reduce;
        }

        /// <summary>
        /// 科室有库存的某药品价格的开药信息，没有时为 null
        /// </summary>
        public DrugStockFirmInfo GetDrugStockInfoFirm(string deptId, decimal drugPriceId)
        {
            return GetDALInstance<IDrugStockDAL>().SelectDrugStockInfoFirm(deptId, drugPriceId);
        }

        /// <summary>
        /// 药房中药品（drugType 1 时 drugSpecId 为药品价格ID）的各批库存：ID、BATCH_NO、QUANTITY、RETAIL_PRICE
        /// </summary>
        public DataSet GetDrugBatchInfo(ParamQueryBath param, int drugType)
        {
            decimal specId = param.drugSpecId;
            if (drugType == 1)
            {
                DrugPrice price = GetDrugPriceById(param.drugSpecId);
                specId = price == null ? -1 : price.DrugSpecId;
            }
            return GetDALInstance<IDrugStockDAL>().SelectDrugBatchInfo(specId, param.DeptId, param.IsBathZero);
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

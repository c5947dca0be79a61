using System;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYHISModel.DICT;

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
    }
}

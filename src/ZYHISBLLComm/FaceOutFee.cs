using System.Collections.Generic;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊计费：临时收费的保存与查询
    /// </summary>
    public class FaceOutFee : AbstractBLL
    {
        /// <summary>
        /// 体检的收费类型（ID1）
        /// </summary>
        private const decimal HealthExamId1 = 11;

        public FaceOutFee(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 保存一条临时收费，回填其 AutoId
        /// </summary>
        public bool SaveOutOrderChargeTmp(OutOrderChargeTmp chargeTmp)
        {
            chargeTmp.AutoId = GetDALInstance<IOutOrderChargeTmpDAL>().InsertOutOrderChargeTmp(chargeTmp);
            return chargeTmp.AutoId > 0;
        }

        /// <summary>
        /// 患者未收费的体检临时收费
        /// </summary>
        public IList<OutOrderChargeTmp> GetHealthExamOutOrderChargeTmpByPatId(decimal patId)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTmpsByPatId(patId, HealthExamId1);
        }

        public FaceOutFee(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 写入一条门诊发票诊疗明细
        /// </summary>
        public bool AddNewOutChargeCure(OutChargeCure outChargeCure)
        {
            return GetDALInstance<ZYHISDAL.Out.IOutChargeCureDAL>().InsertOutChargeCure(outChargeCure) > 0;
        }
    }
}

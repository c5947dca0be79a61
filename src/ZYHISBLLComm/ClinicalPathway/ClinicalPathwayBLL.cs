using ZYHISDAL.In;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.ClinicalPathway
{
    /// <summary>
    /// 临床路径：患者的路径状态记在入院记录上（CLINICAL_PATHWAY_STATUS：0 未入径 1 在径 2 完成 3 退出）
    /// </summary>
    public class ClinicalPathwayBLL : AbstractBLL
    {
        /// <summary>
        /// dbType、connStr 为路径库的类型与连接串，isUse 为启用方式（1、2）；路径状态取自 HIS 库
        /// </summary>
        public ClinicalPathwayBLL(string dbType, string connStr, ITransfer transfer, HISDataObj hisDataObj, string isUse)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 患者的路径是否还在执行（未完成也未退出）
        /// </summary>
        public bool IsFinishCP(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectClinicalPathwayStatus(patInHosId) == 1;
        }
    }
}

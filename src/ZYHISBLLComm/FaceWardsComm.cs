using System.Data;
using ZYHISDAL.Bed;
using ZYHISDAL.Wards;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 病区、床位公共业务
    /// </summary>
    public class FaceWardsComm : AbstractBLL
    {
        public FaceWardsComm(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceWardsComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 医养床位对应的 HIS 床位，没有时为 null
        /// </summary>
        public HisBedVsYyBed SelectHisVsYyBed(string yyBedId)
        {
            return GetDALInstance<IBedDAL>().SelectHisVsYyBed(yyBedId);
        }

        public bool InsertHisVsYyBed(HisBedVsYyBed hisBedVsYyBed)
        {
            return GetDALInstance<IBedDAL>().InsertHisVsYyBed(hisBedVsYyBed);
        }

        /// <summary>
        /// 科室所属的病区（WARD_ID、WARD_NAME、SEX_LIMIT、AGE_LIMIT）；wardId 不为空时只取该病区
        /// </summary>
        public DataSet QueryWardSpecialInfoByDocDept(string docDeptId, string wardId)
        {
            return GetDALInstance<IWardDAL>().SelectWardSpecialByDept(docDeptId, wardId);
        }

        /// <summary>
        /// 病区收治限制，没有设置时为 null
        /// </summary>
        public WardSpecial SelectWardSpecial(string wardId)
        {
            return GetDALInstance<IWardDAL>().SelectWardSpecial(wardId);
        }
    

        /// <summary>
        /// 床位，没有时为 null
        /// </summary>
        public Bed GetBedInfoById(decimal bedId)
        {
            return GetDALInstance<IBedDAL>().SelectBedById(bedId);
        }
    }
}
